/*
 * Records a GameObject's transform and its world position at construction, as its animation
 * starting point.
 */
using UnityEngine;

namespace Gun.Animation
{
    internal class AnimatedButton
    {
        public Transform Transform;
        public Vector3 StartPos;

        public AnimatedButton(GameObject o)
        {
            Transform = o.transform;
            StartPos = Transform.position;
        }
    }
}
