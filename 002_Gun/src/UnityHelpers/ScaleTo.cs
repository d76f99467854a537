/*
 * Interpolates the target's local scale from the value captured in OnEnter to targetScale.
 */
using UnityEngine;

namespace UnityHelpers {
	public class ScaleTo : ActionInterval {
		private bool ngui;
		private Transform _cachedTransform;
		public Vector3 targetScale { get; protected set; }
		public Vector3 originalScale { get; protected set; }
		public ScaleTo(Vector3 scale, float _duration, bool _ngui = false) : base(_duration) {
			targetScale = scale;
			ngui = _ngui;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			if(newTarget == null) {
				Abort();
				return;
			}
			_cachedTransform = target.transform;
			originalScale = _cachedTransform.localScale;
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);

			if(target == null) {
				return;
			}
			_cachedTransform.localScale = Vector3.Lerp(originalScale, targetScale, timeRate);
			// When the ngui flag is set, each update also calls MarkAsChangedRecursive on the
			// target after the scale is written.
			if(ngui) {
				MarkAsChangedRecursive(target);
			}
		}
	}
}
