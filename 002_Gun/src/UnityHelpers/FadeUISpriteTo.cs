namespace UnityHelpers {
	/// <summary>
	/// Fades the target's UISprite.
	/// </summary>
	public class FadeUISpriteTo : FadeUIRectTo<UISprite> {
		public FadeUISpriteTo(float alpha, float _duration) : base(alpha, _duration) {
		}
	}
}
