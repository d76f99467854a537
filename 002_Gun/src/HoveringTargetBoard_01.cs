/*
 * Board that falls when shot. The first hit since it was enabled hides the notification particles,
 * hands the rigidbody to physics with a push at the hit point, and reports one point.
 */
using UnityEngine;

public class HoveringTargetBoard_01 : AbstractTargetBoard
{
    [SerializeField]
    private ParticleSystem _notificationParticles;

    [SerializeField]
    private Rigidbody _rigidBody;

    private int _hitCount;

    public void Awake()
    {
    }
        
    public void OnEnable()
    {
        _hitCount = 0;
    }

    public override void MakeHit(float damage, Ray ray, Collider collider, Vector3 hitPosition, string shooterID)
    {
        _hitCount++;

        // Later hits return early until OnEnable resets the counter.
        if (_hitCount > 1)
        {
            return;
        }

        if(_notificationParticles != null)
        {
            _notificationParticles.gameObject.SetActive(false); 
        }

        _rigidBody.isKinematic = false;
        _rigidBody.useGravity = true;

        // The push scales with damage; for example, damage 2 gives a force of 100 along the ray
        // direction.
        _rigidBody.AddForceAtPosition(ray.direction * damage * 50, hitPosition);

        Evt<float, GameObject, string>.Dispatch(Events.TARGET_SHOT, 1, gameObject, shooterID);
    }
}
