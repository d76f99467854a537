using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Turns the world Euler angles by an offset from their value on entry; offsets over 360 spin
	/// whole turns.
	/// </summary>
	public class RotateBy : ActionInterval {
		private Transform _cachedTransform;
		private Vector3 offsetRotation;
		private Vector3 originalRotation;
		public RotateBy(Vector3 rotation, float _duration) : base(_duration) {
			offsetRotation = rotation;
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
			_cachedTransform.eulerAngles = originalRotation + offsetRotation * timeRate;
		}
	}
}
