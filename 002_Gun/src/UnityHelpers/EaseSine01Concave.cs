using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// The concave quarter sine from 0 to 1, sin(t·π/2): fast at first, slowing to the end.
	/// </summary>
	public class EaseSine01Concave : ActionEase {
		public EaseSine01Concave(ActionInterval action) : base(action) {
		}
		protected override float Ease(float timeRate) {
			return Mathf.Sin(timeRate * Mathf.PI * 0.5f);
		}
	}
}
