using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Local-space version of MoveTo, used for NGUI elements inside their parent.
	/// </summary>
	public class MoveLocalTo : ActionInterval {
		private bool ngui;
		private Transform _cachedTransform;
		private Vector3 targetPosition;
		private Vector3 originalPosition;
		public MoveLocalTo(Vector3 position, float _duration, bool _ngui = false) : base(_duration) {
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
			originalPosition = _cachedTransform.localPosition;
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);

			if(target == null) {
				return;
			}
			_cachedTransform.localPosition = Vector3.Lerp(originalPosition, targetPosition, timeRate);
			if(ngui) {
				MarkAsChangedRecursive(target);
			}
		}
	}
}
