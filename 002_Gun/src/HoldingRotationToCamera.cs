/*
 * Turns this object about the vertical axis to face a target. The target is the opponent's head
 * when an EnemyShooting component is present, and otherwise the main camera.
 */
using UnityEngine;

public class HoldingRotationToCamera : MonoBehaviour {

	Transform	target;

	Vector3	prevPlayerPos = Vector3.zero;
    
    public bool forceRotate = false;
    private Enemy enemy;
    
	void Start () {
		EnemyShooting enemyShooting = GetComponent<EnemyShooting>();
        enemy = GetComponent<Enemy>();

		if (enemyShooting != null) {
			target = enemyShooting.OponentHead.transform;
		} else {
			target = GameObject.FindGameObjectWithTag("MainCamera").transform;
		}
	}

	/// <summary>
	/// Unless forceRotate is set, it skips turning until the target has moved at least 0.2 units
	/// since the last turn. A dead enemy never turns.
	/// </summary>
	void Update () {
        if (!forceRotate) {
		    if ((target.position - prevPlayerPos).magnitude < 0.2f) {
			    return;
		    }
        }

        if (enemy != null) {
            if (!enemy.alive) {
                return;
            }
        }
        
		Vector3 forward = target.position - transform.position;
		// Flattening the direction keeps the object upright.
		forward.y = 0.0f;
		transform.rotation = Quaternion.LookRotation(forward);
		prevPlayerPos = target.position;
	}
}
