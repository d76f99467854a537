using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// An action of known length: duration is its whole time, interval the part used so far.
	/// </summary>
	public abstract class FiniteTimeAction : Action {
		public float duration { get; set; }
		public float interval { get; protected set; }
	}
}
