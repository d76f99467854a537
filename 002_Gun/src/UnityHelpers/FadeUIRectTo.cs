using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Lerps the alpha of the target's NGUI rect of type T from its value on entry; a target without
	/// one is left alone.
	/// </summary>
	public abstract class FadeUIRectTo<T> : ActionInterval where T : UIRect {
		private T _cachedRect;
		private float targetAlpha;
		private float originalAlpha;
		protected FadeUIRectTo(float alpha, float _duration) : base(_duration) {
			targetAlpha = alpha;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			if(newTarget == null) {
				Abort();
				return;
			}
			_cachedRect = target.GetComponent<T>();
			if(_cachedRect != null) {
				originalAlpha = _cachedRect.alpha;
			}
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);

			if(target == null || _cachedRect == null) {
				return;
			}
			_cachedRect.alpha = Mathf.Lerp(originalAlpha, targetAlpha, timeRate);
		}
	}
}
