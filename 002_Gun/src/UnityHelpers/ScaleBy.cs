/*
 * Changes the target's local scale relative to the scale captured in OnEnter, either by
 * multiplying by offsetScale or by adding it.
 */
using UnityEngine;

namespace UnityHelpers {
	public class ScaleBy : ActionInterval {
		private Transform _cachedTransform;
		private bool mult;
		public Vector3 offsetScale { get; protected set; }
		public Vector3 originalScale { get; protected set; }
		public ScaleBy(Vector3 scale, float _duration, bool _mult = false) : base(_duration) {
			offsetScale = scale;
			mult = _mult;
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
			// Starting from a scale of (1,1,1) with an offset of (2,2,2), the multiply branch ends
			// at (2,2,2) and is at (1.5,1.5,1.5) halfway. The additive branch ends at (3,3,3) and
			// is not clamped by Lerp.
			if(mult) {
				var targetScale = originalScale;
				targetScale.Scale(offsetScale);
				_cachedTransform.localScale = Vector3.Lerp(originalScale, targetScale, timeRate);
			} else {
				_cachedTransform.localScale = originalScale + (offsetScale * timeRate);
			}
		}
	}
}
