using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Takes no time: it is done after its first step and uses none of the step's time.
	/// </summary>
	public abstract class ActionInstant : FiniteTimeAction {
		private bool done;
		public override bool isDone {
			get {
				return done;
			}
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			done = false;
		}
		public override void Step(float dt) {
			done = true;
		}
	}
}
