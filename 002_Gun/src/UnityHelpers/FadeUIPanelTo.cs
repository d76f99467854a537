namespace UnityHelpers {
	/// <summary>
	/// Fades the target's UIPanel.
	/// </summary>
	public class FadeUIPanelTo : FadeUIRectTo<UIPanel> {
		public FadeUIPanelTo(float alpha, float _duration) : base(alpha, _duration) {
		}
	}
}
