/*
 * Runs all child actions at once on the same target. The duration is that of the longest child, so
 * children of 1 and 3 seconds give 3.
 */
using UnityEngine;
using System.Collections;

namespace UnityHelpers {
	public class Simultaneity : ActionInterval {
		private ArrayList actions;
		public Simultaneity(ArrayList array) : base(0f) {
			actions = array;
			
			foreach(FiniteTimeAction action in actions) {
				duration = Mathf.Max(duration, action.duration);
			}
		}
		public Simultaneity(params FiniteTimeAction[] list) : base(0f) {
			actions = new ArrayList(list);

			foreach(FiniteTimeAction action in actions) {
				duration = Mathf.Max(duration, action.duration);
			}
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			foreach(FiniteTimeAction action in actions) {
				action.OnEnter(newTarget);
			}
		}
		public override void Step(float dt) {
			base.Step(dt);
			// Children that report done are no longer stepped, but OnExit still reaches every
			// child.
			foreach(FiniteTimeAction action in actions) {
				if(!action.isDone) {
					action.Step(dt);
				}
			}
		}
		public override void OnExit() {
			base.OnExit();
			foreach(FiniteTimeAction action in actions) {
				action.OnExit();
			}
		}
	}
}
