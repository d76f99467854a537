/*
 * Moves the target's world Euler angles from the values captured in OnEnter toward targetRotation,
 * interpolating each component separately.
 */
using UnityEngine;

namespace UnityHelpers {
	public class RotateTo : ActionInterval {
		private Transform _cachedTransform;
		public Vector3 targetRotation { get; protected set; }
		public Vector3 originalRotation { get; protected set; }
		public RotateTo(Vector3 rotation, float _duration) : base(_duration) {
			targetRotation = rotation;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			if(newTarget == null) {
				Abort();
				return;
			}
			_cachedTransform = target.transform;
			originalRotation = _cachedTransform.eulerAngles;
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);

			if(target == null) {
				return;
			}
			// The lerp clamps timeRate to 0..1. It does not wrap angles, so y 350 to y 10 sweeps
			// through 180.
			_cachedTransform.eulerAngles = Vector3.Lerp(originalRotation, targetRotation, timeRate);
		}
	}
}
