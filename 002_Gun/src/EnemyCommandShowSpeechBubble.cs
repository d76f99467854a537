/*
 * Shows a localized speech bubble above an enemy as a timed command step. StartCommand
 * instantiates the prefab, takes its SpeechBubble component, places it at the enemy's position
 * plus positionOffset facing the flattened reverse camera direction, fills in text, size, font
 * size and pointer offset, and shows it. Two sequences on the bubble hide it hideDuration before
 * duration ends and then call Finish, which destroys it. When waitToHide is false the command
 * reports done at once and adds FollowGameObject and, if asked, LookAt components to the bubble.
 * FixedUpdate moves the bubble with the enemy and hides it when the enemy is no longer alive.
 */
using UnityHelpers;
using UnityEngine;

[System.Serializable]
public class EnemyCommandShowSpeechBubble : EnemyCommand
{
    const float hideDuration = 0.2f;

    public float duration       = 1;
    /// <summary>
    /// Passed through Localization.Get at start, so this holds the key given to the lookup rather
    /// than the shown text.
    /// </summary>
    public string text;
    public int width;
    public int height;
    /// <summary>
    /// Passed straight to SpeechBubble.FontSize when the bubble is set up.
    /// </summary>
    public int maxFontSize      = 100;
    public Vector3 positionOffset    = new Vector3(0, 1.75f, 0);
    public Vector3 pointerOffset;
    /// <summary>
    /// Decides whether FixedUpdate re-aims the bubble each step and whether a LookAt is added in
    /// the non-waiting case; StartCommand sets the first facing either way.
    /// </summary>
    public bool updateRotation       = false;
    /// <summary>
    /// When false, isDone is set right after showing, while the bubble's own timers still hide and
    /// destroy it later.
    /// </summary>
    public bool waitToHide           = true;

    public GameObject bubblePrefab;
    SpeechBubble bubbleInstance;

    public EnemyCommandShowSpeechBubble()
    {
    }

    public override bool cloneable
    {
        get { return true; }
    }

    public static string CommandName()
    {
        return "ShowSpeechBubble";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandShowSpeechBubble).clone = true;
        (other as EnemyCommandShowSpeechBubble).duration = duration;
        (other as EnemyCommandShowSpeechBubble).text = text;
        (other as EnemyCommandShowSpeechBubble).width = width;
        (other as EnemyCommandShowSpeechBubble).height = height;
        (other as EnemyCommandShowSpeechBubble).maxFontSize = maxFontSize;
        (other as EnemyCommandShowSpeechBubble).positionOffset = positionOffset;
        (other as EnemyCommandShowSpeechBubble).pointerOffset = pointerOffset;
        (other as EnemyCommandShowSpeechBubble).updateRotation = updateRotation;
        (other as EnemyCommandShowSpeechBubble).waitToHide = waitToHide;
        (other as EnemyCommandShowSpeechBubble).bubblePrefab = bubblePrefab;

        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        // GetComponent yields null when the prefab has no SpeechBubble; in that case the command
        // is marked done with no bubble shown.
        bubbleInstance = GameObject.Instantiate(bubblePrefab).GetComponent<SpeechBubble>();
        if (bubbleInstance != null)
        {
            // Parenting briefly applies positionOffset in the enemy's local space; unparenting
            // then keeps that world position without following the enemy's transform.
            bubbleInstance.transform.parent = target.transform;
            bubbleInstance.transform.localPosition = positionOffset;
            bubbleInstance.transform.parent = null;
            
            Vector3 camForwardNoY = -MonoSingleton<PlayerManager>.instance.cameraController.CameraZoomController.transform.forward;
            camForwardNoY.y = 0;
            bubbleInstance.transform.forward = camForwardNoY;
            
            // The key is translated at display time, so the bubble shows the text of the language
            // active when the command starts.
            bubbleInstance.Text   = Localization.Get(text, true);
            bubbleInstance.Width  = width;
            bubbleInstance.Height = height;
            bubbleInstance.FontSize = maxFontSize;
            bubbleInstance.PointerOffset = pointerOffset;
            bubbleInstance.enemy = target;
            bubbleInstance.Show(true);

            // With the default duration of 1 s and hideDuration of 0.2 s, Hide runs at 0.8 s and
            // Finish at 1 s.
            new Sequence(
                new DelayTime(duration - hideDuration),
                new Call(Hide)
                ).Start(bubbleInstance.gameObject);

            new Sequence(
                new DelayTime(duration),
                new Call(Finish)
                ).Start(bubbleInstance.gameObject);

            // The command reports done here; the timers set up above still call Hide and then
            // Finish, which sets isDone again and destroys the bubble.
            if (waitToHide == false)
            {
                isDone = true;
                // The follow component gets the same positionOffset and the enemy's transform as
                // its target.
                FollowGameObject followScript = 
                    bubbleInstance.gameObject.AddComponent<FollowGameObject>();
                followScript.offset = positionOffset;
                followScript.target = target.transform;

                if (updateRotation)
                {
                    LookAt lookScript = 
                        bubbleInstance.gameObject.AddComponent<LookAt>();
                    // LookAt is aimed at the camera transform itself, not at the flattened
                    // direction used elsewhere in this command.
                    lookScript.target = MonoSingleton<PlayerManager>.instance.cameraController.CameraZoomController.transform;
                    
                }
                    
            }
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
        else if(bubbleInstance != null)
        {
            // Position is set in world space every step; rotation is refreshed only when
            // updateRotation is true, otherwise the bubble keeps its starting facing.
            bubbleInstance.transform.position = target.transform.position + positionOffset;

            if (updateRotation)
            {
                Vector3 camForwardNoY = -MonoSingleton<PlayerManager>.instance.cameraController.CameraZoomController.transform.forward;
                camForwardNoY.y = 0;
                bubbleInstance.transform.forward = camForwardNoY;
            }

        }
    }

    /// <summary>
    /// Calls Show(false) rather than deactivating the GameObject; the object itself remains until
    /// Finish destroys it.
    /// </summary>
    public void Hide()
    {
        if(bubbleInstance != null)
        {
            bubbleInstance.Show(false);
        }
    }

    public void Finish()
    {
        isDone = true;
        if (bubbleInstance != null)
        {
            GameObject.Destroy(bubbleInstance.gameObject);
        }
    }
}
