using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Lerps the alpha of the target's UIPanel from its value on entry; a target without one is
	/// left alone.
	/// </summary>
	public class FadeUIPanelTo : ActionInterval {
		private UIPanel _cachedPanel;
		private float targetAlpha;
		private float originalAlpha;
		public FadeUIPanelTo(float alpha, float _duration) : base(_duration) {
			targetAlpha = alpha;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			if(newTarget == null) {
				Abort();
				return;
			}
			_cachedPanel = target.GetComponent<UIPanel>();
			if(_cachedPanel != null) {
				originalAlpha = _cachedPanel.alpha;
			}
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);

			if(target == null || _cachedPanel == null) {
				return;
			}
			_cachedPanel.alpha = Mathf.Lerp(originalAlpha, targetAlpha, timeRate);
		}
	}
}
