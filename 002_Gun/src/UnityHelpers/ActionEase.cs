using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Wraps an interval action of the same duration and hands it a reshaped time rate; the curves
	/// keep 0 at 0 and 1 at 1, so the inner action still ends where it would.
	/// </summary>
	public class ActionEase : ActionInterval {
		protected ActionInterval innerAction;
		public ActionEase(ActionInterval action) : base(action.duration) {
			innerAction = action;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			innerAction.OnEnter(newTarget);
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);
			innerAction.Update(Ease(timeRate));
		}
		public override void OnExit() {
			base.OnExit();
			innerAction.OnExit();
		}
		protected virtual float Ease(float timeRate) {
			return timeRate;
		}
	}
}
