using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Starts almost still and speeds up: 2^(10(t-1)), with 0 at the start.
	/// </summary>
	public class EaseExponentialIn : ActionEase {
		public EaseExponentialIn(ActionInterval action) : base(action) {
		}
		protected override float Ease(float timeRate) {
			return timeRate <= 0f ? 0f : Mathf.Pow(2f, 10f * (timeRate - 1f));
		}
	}
}
