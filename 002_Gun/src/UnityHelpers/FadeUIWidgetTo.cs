using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Lerps the alpha of the target's UIWidget from its value on entry; a target without one is
	/// left alone.
	/// </summary>
	public class FadeUIWidgetTo : ActionInterval {
		private UIWidget _cachedWidget;
		private float targetAlpha;
		private float originalAlpha;
		public FadeUIWidgetTo(float alpha, float _duration) : base(_duration) {
			targetAlpha = alpha;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			if(newTarget == null) {
				Abort();
				return;
			}
			_cachedWidget = target.GetComponent<UIWidget>();
			if(_cachedWidget != null) {
				originalAlpha = _cachedWidget.alpha;
			}
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);

			if(target == null || _cachedWidget == null) {
				return;
			}
			_cachedWidget.alpha = Mathf.Lerp(originalAlpha, targetAlpha, timeRate);
		}
	}
}
