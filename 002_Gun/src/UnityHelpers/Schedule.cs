/*
 * Wraps any action and calls its parameterless Step every frame, unless paused. It never reports
 * done.
 */
using UnityEngine;

namespace UnityHelpers {
	public class Schedule : Action {
		private Action innerAction;
		public override bool isDone {
			get {
				return false;
			}
		}
		public Schedule(Action action) {
			innerAction = action;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			
			innerAction.OnEnter(newTarget);
		}
		public override void Step(float dt) {
			if(!CheckIntegrity()) {
				return;
			}
			if(pause) {
				return;
			}
			
			// dt is not passed on to the inner action.
			innerAction.Step();
		}
		public override void OnExit() {
			base.OnExit();
			
			innerAction.OnExit();
		}
	}
}
