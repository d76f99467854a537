/*
 * Spawns a reaction prefab above an enemy for a fixed time as one step of the enemy's command
 * script. StartCommand places one instance at the enemy's position plus positionOffset, leaves it
 * unparented, and turns it to face along the flattened reverse of the camera's forward. It then
 * starts two timed sequences on the instance: Hide deactivates it hideDuration before the end, and
 * Finish marks the command done and destroys it at duration. Meanwhile FixedUpdate keeps the
 * instance above the enemy and facing the camera, and hides it once the enemy is no longer alive.
 */
using UnityHelpers;
using UnityEngine;

public class EnemyCommandShowReaction : EnemyCommand
{
    const float hideDuration = 0.2f;

    public GameObject reactionPrefab;
    GameObject _reactionGO;
    public float duration       = 2;
    public Vector3 positionOffset    = new Vector3(0, 1.75f, 0);

    public EnemyCommandShowReaction()
    {
    }

    public override bool cloneable
    {
        get { return true; }
    }

    public static string CommandName()
    {
        return "ShowReaction";
    }

    /// <summary>
    /// Copies the configured settings onto the clone; _reactionGO is per run and stays unset until
    /// StartCommand creates it.
    /// </summary>
    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandShowReaction).clone = true;
        (other as EnemyCommandShowReaction).duration = duration;
        (other as EnemyCommandShowReaction).positionOffset = positionOffset;
        (other as EnemyCommandShowReaction).reactionPrefab = reactionPrefab;

        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        // An enemy whose pending damage already brings it to zero or below gets no reaction; Hide
        // has no instance to act on yet, and the method returns without creating one or setting
        // isDone.
        if (enemy.futureHp <= 0f)
        {
            Hide();
            return;
        }

        _reactionGO = GameObject.Instantiate(reactionPrefab);
        if (_reactionGO != null)
        {

            // Parenting briefly lets localPosition apply the offset in the enemy's local space,
            // rotated and scaled with it; unparenting then leaves the object at that world spot,
            // no longer moved by the enemy's transform.
            _reactionGO.transform.parent = target.transform;
            _reactionGO.transform.localPosition = positionOffset;
            _reactionGO.transform.parent = null;
           
            // Negating the camera forward and zeroing y gives a horizontal direction, so the
            // prefab stays upright and turns only about the vertical axis.
            Vector3 camForwardNoY = -MonoSingleton<PlayerManager>.instance.cameraController.CameraZoomController.transform.forward;
            camForwardNoY.y = 0;
            _reactionGO.transform.forward = camForwardNoY;

            // With the defaults of 2 and 0.2, the object is hidden at 1.8 s and Finish runs at 2
            // s.
            new Sequence(
                new DelayTime(duration - hideDuration),
                new Call(Hide)
                ).Start(_reactionGO.gameObject);

            new Sequence(
                new DelayTime(duration),
                new Call(Finish)
                ).Start(_reactionGO.gameObject);

            
        }
        else
        {
            isDone = true;
        }
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        estimatedDuration = duration;

        return duration;
    }

    public override void FixedUpdate()
    {
        if (!target.alive)
        {
            Hide();
        }
        else if(_reactionGO != null)
        {
            // Unlike StartCommand, the offset is added in world space here, so from the first
            // fixed step the object sits straight above the enemy's position.
            _reactionGO.transform.position = target.transform.position + positionOffset;

            Vector3 camForwardNoY = -MonoSingleton<PlayerManager>.instance.cameraController.CameraZoomController.transform.forward;
            camForwardNoY.y = 0;
            _reactionGO.transform.forward = camForwardNoY;
        }
    }

    public void Hide()
    {
        if(_reactionGO != null)
        {
            _reactionGO.SetActive(false);
        }
    }

    /// <summary>
    /// Reached from the timed sequence; isDone is set first, and the Unity null check skips the
    /// destroy if the object is already gone.
    /// </summary>
    public void Finish()
    {
        isDone = true;
        if (_reactionGO != null)
        {
            GameObject.Destroy(_reactionGO);
        }
    }
}
