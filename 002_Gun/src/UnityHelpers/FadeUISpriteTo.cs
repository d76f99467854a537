using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Lerps the alpha of the target's UISprite from its value on entry; a target without one is
	/// left alone.
	/// </summary>
	public class FadeUISpriteTo : ActionInterval {
		private UISprite _cachedSprite;
		private float targetAlpha;
		private float originalAlpha;
		public FadeUISpriteTo(float alpha, float _duration) : base(_duration) {
			targetAlpha = alpha;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			if(newTarget == null) {
				Abort();
				return;
			}
			_cachedSprite = target.GetComponent<UISprite>();
			if(_cachedSprite != null) {
				originalAlpha = _cachedSprite.alpha;
			}
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);

			if(target == null || _cachedSprite == null) {
				return;
			}
			_cachedSprite.alpha = Mathf.Lerp(originalAlpha, targetAlpha, timeRate);
		}
	}
}
