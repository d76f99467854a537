/*
 * Wraps an interval action and restarts it each time it finishes, so this action never reports
 * done.
 */
using UnityEngine;

namespace UnityHelpers {
	public class RepeatForever : Action {
		private ActionInterval innerAction;
		public override bool isDone {
			get {
				return false;
			}
		}
		private float previousInterval;
		public RepeatForever(ActionInterval action) {
			innerAction = action;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			
			innerAction.OnEnter(newTarget);
			previousInterval = innerAction.interval;
		}
		public override void Step(float dt) {
			if(!CheckIntegrity()) {
				return;
			}
			if(pause) {
				return;
			}
			
			// dt is reduced by how far the inner interval moved since previousInterval, and any
			// positive remainder is stepped into the restarted action. For example, if the
			// interval went from 0.8 to 1.0 on a dt of 0.5, the new run is stepped with 0.3.
			innerAction.Step(dt);
			while(innerAction.isDone) {
				dt -= (innerAction.interval - previousInterval);
				
				innerAction.OnExit();
				innerAction.OnEnter(target);
				
				if(dt > 0f) {
					innerAction.Step(dt);
				}
				
				previousInterval = innerAction.interval;
			}
			
		}
		public override void OnExit() {
			base.OnExit();
			
			innerAction.OnExit();
		}
		
	}
}
