/*
 * Base for shootable boards: each hit arrives through MakeHit with damage, ray, struck collider,
 * hit point and shooter ID, and the board event names are shared here.
 */
using UnityEngine;

public abstract class AbstractTargetBoard : MonoBehaviour
{
    public struct Events
    {
        public const string TARGET_SHOT = "AbstractTargetBoard.TARGET_SHOT";
        public const string TARGET_WILL_BE_SHOT = "AbstractTargetBoard.WILL_BE_TARGET_SHOT";
    }

    public abstract void MakeHit(float damage, Ray ray, Collider collider, Vector3 hitPosition, string shooterID);
}
