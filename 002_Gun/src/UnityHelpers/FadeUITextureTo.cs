namespace UnityHelpers {
	/// <summary>
	/// Fades the target's UITexture.
	/// </summary>
	public class FadeUITextureTo : FadeUIRectTo<UITexture> {
		public FadeUITextureTo(float alpha, float _duration) : base(alpha, _duration) {
		}
	}
}
