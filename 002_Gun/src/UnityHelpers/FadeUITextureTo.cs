using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Lerps the alpha of the target's UITexture from its value on entry; a target without one is
	/// left alone.
	/// </summary>
	public class FadeUITextureTo : ActionInterval {
		private UITexture _cachedTexture;
		private float targetAlpha;
		private float originalAlpha;
		public FadeUITextureTo(float alpha, float _duration) : base(_duration) {
			targetAlpha = alpha;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			if(newTarget == null) {
				Abort();
				return;
			}
			_cachedTexture = target.GetComponent<UITexture>();
			if(_cachedTexture != null) {
				originalAlpha = _cachedTexture.alpha;
			}
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);

			if(target == null || _cachedTexture == null) {
				return;
			}
			_cachedTexture.alpha = Mathf.Lerp(originalAlpha, targetAlpha, timeRate);
		}
	}
}
