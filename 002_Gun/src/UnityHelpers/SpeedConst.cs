/*
 * Runs an inner action at a fixed speed. Its own duration is the inner duration divided by that
 * speed, so a 2 s action at speed 4 lasts 0.5 s.
 */
using UnityEngine;

namespace UnityHelpers {
	public class SpeedConst : ActionInterval {
		private ActionInterval innerAction;
		public float speed { get; private set; }

		public SpeedConst(ActionInterval action, float newSpeed) : base(action.duration / newSpeed) {
			innerAction = action;
			speed = newSpeed;
		}
		public override void Step(float dt) {
			base.Step(dt);
			// The base class gets the raw dt while the inner action gets the scaled dt, which
			// keeps both finishing together.
			innerAction.Step(dt * speed);
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			innerAction.OnEnter(newTarget);
		}
		public override void OnExit() {
			base.OnExit();
			innerAction.OnExit();
		}
	}
}
