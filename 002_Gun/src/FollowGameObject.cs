/*
 * Each frame, places this object at the target's position plus a fixed world-space offset; does
 * nothing while target is null.
 */
using UnityEngine;

public class FollowGameObject : MonoBehaviour {
    public Transform target;
    public Vector3 offset;
    
    public void Update() {
        if (this.target != null) {
            this.transform.position = this.target.position + this.offset;
        }
    }
}
