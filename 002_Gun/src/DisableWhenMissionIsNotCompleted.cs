/*
 * On Start, hides its GameObject if the chosen mission in the assigned set is locked.
 */
using UnityEngine;

public class DisableWhenMissionIsNotCompleted : MonoBehaviour {

    public ChallengeMissionSet set;
    public int missionIndex = 0;
	
	void Start () {
	    if(set.missions[missionIndex].Locked)
        {
            gameObject.SetActive(false);
        }
	}

}
