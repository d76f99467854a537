/*
 * Steps an inner interval action with dt multiplied by speed, and reports done when the inner
 * action does. The speed can be changed while the action runs.
 */
using UnityEngine;

namespace UnityHelpers {
	public class Speed : Action {
		private ActionInterval innerAction;
		public float speed { get; set; }
		public override bool isDone {
			get {
				return innerAction.isDone;
			}
		}
		public Speed(ActionInterval action, float newSpeed) {
			innerAction = action;
			speed = newSpeed;
		}
		public override void Step(float dt) {
			if(!CheckIntegrity()) {
				return;
			}
			if(pause) {
				return;
			}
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
