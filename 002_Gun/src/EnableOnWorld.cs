/*
 * On Start, if the current mission set belongs to the chosen world, sets the target's active
 * state, or this object's when no target is assigned.
 */
using UnityEngine;

public class EnableOnWorld : MonoBehaviour
{
    public GameObject target;
    public ChallengeMissionSet.World world;
    public bool enable = true;

	// Use this for initialization
	void Start ()
    {
        // Nothing changes when no set is current or when its world differs.
        if (ChallengeBalance.instance.currentSet != null && ChallengeBalance.instance.currentSet.world == world)
        {
            if(target == null)
            {
                gameObject.SetActive(enable);
            }
            else
            {
                target.SetActive(enable);
            }
        }
	}
}
