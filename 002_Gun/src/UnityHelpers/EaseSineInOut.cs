using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Slow at both ends, fastest in the middle: (1 - cos(t·π)) / 2.
	/// </summary>
	public class EaseSineInOut : ActionEase {
		public EaseSineInOut(ActionInterval action) : base(action) {
		}
		protected override float Ease(float timeRate) {
			return 0.5f * (1f - Mathf.Cos(timeRate * Mathf.PI));
		}
	}
}
