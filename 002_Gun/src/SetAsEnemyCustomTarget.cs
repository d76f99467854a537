/*
 * Puts this object's aim point and mortal object into the static CustomEnemyTargets list at a
 * fixed index. SceneLoader clears that list when the main menu opens.
 */
using UnityEngine;

public class SetAsEnemyCustomTarget : MonoBehaviour
{
    public Transform aimPosition;
    public MortalGameObject mortalObject;
    public int index;

    // Use this for initialization
    void Awake ()
    {
	    CustomEnemyTargets.CustomEnemyTarget customTarget = new CustomEnemyTargets.CustomEnemyTarget();
	    // Falls back to a MortalGameObject on the same object.
	    if (mortalObject == null)
	    {
	        mortalObject = GetComponent<MortalGameObject>();
	    }
	    customTarget.aimPosition = aimPosition;
	    customTarget.target = mortalObject;
	    if (aimPosition == null || mortalObject == null)
	    {
	        DDebug.LogError(gameObject.name + " aimPosition or mortalObject is empty", LogTags.gameplay);
	    }
	    else if (CustomEnemyTargets.targets.Count > index)
	    {
	        CustomEnemyTargets.targets[index] = customTarget;
	    }
	    else
	    {
	        // Pads the list up to index, e.g. Count 1 and index 3 add three copies at 1 to 3;
	        // components with index 1 or 2 overwrite theirs later.
	        while (CustomEnemyTargets.targets.Count <= index)
	        {
                CustomEnemyTargets.targets.Add(customTarget);
            }
        }
	}

}
