using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Lerps the world position from its value on entry to a fixed point; onUpdate runs after each
	/// move, and with ngui the widgets below are marked changed.
	/// </summary>
	public class MoveTo : ActionInterval {
		public delegate void OnUpdateDelegate();
		private bool ngui;
		private Transform _cachedTransform;
		private Vector3 targetPosition;
		private Vector3 originalPosition;
		public OnUpdateDelegate onUpdate;
		public MoveTo(Vector3 position, float _duration, bool _ngui = false) : base(_duration) {
			targetPosition = position;
			ngui = _ngui;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			if(newTarget == null) {
				Abort();
				return;
			}
			_cachedTransform = target.transform;
			originalPosition = _cachedTransform.position;
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);

			if(target == null) {
				return;
			}
			_cachedTransform.position = Vector3.Lerp(originalPosition, targetPosition, timeRate);
			if(ngui) {
				MarkAsChangedRecursive(target);
			}
			if(onUpdate != null) {
				onUpdate();
			}
		}
	}
}
