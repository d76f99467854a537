/*
 * Turns the target's local Euler angles from the values captured in OnEnter toward targetRotation,
 * interpolating each component separately.
 */
using UnityEngine;

namespace UnityHelpers {
	public class RotateLocalTo : ActionInterval {
		private Transform _cachedTransform;
		public Vector3 targetRotation { get; protected set; }
		public Vector3 originalRotation { get; protected set; }
		public RotateLocalTo(Vector3 rotation, float _duration) : base(_duration) {
			targetRotation = rotation;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			if(newTarget == null) {
				Abort();
				return;
			}
			_cachedTransform = target.transform;
			originalRotation = _cachedTransform.localEulerAngles;
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);

			if(target == null) {
				return;
			}
			// Vector3.Lerp clamps timeRate to 0..1 and does not wrap angles. Going from y 350 to y
			// 10, the halfway point is y 180 rather than 0.
			_cachedTransform.localEulerAngles = Vector3.Lerp(originalRotation, targetRotation, timeRate);
		}
	}
}
