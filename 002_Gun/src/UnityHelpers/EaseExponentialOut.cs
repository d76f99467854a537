using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Starts fast and slows down: 1 - 2^(-10t), with 1 at the end.
	/// </summary>
	public class EaseExponentialOut : ActionEase {
		public EaseExponentialOut(ActionInterval action) : base(action) {
		}
		protected override float Ease(float timeRate) {
			return timeRate >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * timeRate);
		}
	}
}
