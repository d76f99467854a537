/*
 * Turns its own collider on unconditionally, and off only when one fixed entry of the first
 * mission set exists and is unlocked.
 */
using UnityEngine;

public class ColliderToggle : MonoBehaviour
{
    public void EnableCollider()
    {
        ((Component)this).GetComponent<Collider>().enabled = true;
    }

    public void DisableCollider()
    {
        ChallengeMission challengeMission = UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets[0].missions[8];
        if (challengeMission != null && !challengeMission.Locked)
        {
            ((Component)this).GetComponent<Collider>().enabled = false;
        }
    }
}
