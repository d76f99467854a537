namespace UnityHelpers {
	/// <summary>
	/// Fades the target's UIWidget.
	/// </summary>
	public class FadeUIWidgetTo : FadeUIRectTo<UIWidget> {
		public FadeUIWidgetTo(float alpha, float _duration) : base(alpha, _duration) {
		}
	}
}
