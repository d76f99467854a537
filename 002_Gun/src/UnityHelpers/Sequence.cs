/*
 * Runs its child actions one after another on the same target, as one interval whose duration is
 * the sum of the children's nonzero durations. Time left over when a child finishes is handed to
 * the next child, so several short children can finish within a single Step.
 */
using UnityEngine;
using System.Collections;

namespace UnityHelpers {
	public class Sequence : ActionInterval {
		private int currentIndex = -1;
		private ArrayList actions;
		/// <summary>
		/// Set when any child has zero duration. isDone then checks every child instead of
		/// comparing interval with duration. For example, durations of 1, 0 and 2 give a duration
		/// of 3 with this flag set.
		/// </summary>
		private bool hasInstantActions;

		public Sequence() : base(0f) {
			actions = new ArrayList();
		}
		public Sequence(ArrayList array) : base(0f) {
			actions = array;
			
			foreach(FiniteTimeAction action in actions) {
				if(action.duration == 0f) {
					hasInstantActions = true;
				} else {
					duration += action.duration;
				}
			}
		}
		public Sequence(params FiniteTimeAction[] list) : base(0f) {
			actions = new ArrayList(list);

			foreach(FiniteTimeAction action in actions) {
				if(action.duration == 0f) {
					hasInstantActions = true;
				} else {
					duration += action.duration;
				}
			}
		}
		public int amount {
			get {
				return (actions != null) ? actions.Count : 0;
			}
		}
		public override bool isDone {
			get {
				if(hasInstantActions) {
					foreach(Action action in actions) {
						if(!action.isDone) {
							return false;
						}
					}
					return true;
				}
				return interval >= duration;
			}
		}
		public static void Perform(GameObject target, params FiniteTimeAction[] list) {
			new Sequence(list).Start(target);
		}
		public void AddAction(FiniteTimeAction action) {
			if(action != null) {
				actions.Add(action);
				
				if(action.duration == 0f) {
					hasInstantActions = true;
				}else{
					duration += action.duration;
				}
			}
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			
			currentIndex = 0;
			
			(actions[currentIndex] as FiniteTimeAction).OnEnter(target);
		}
		/// <summary>
		/// t holds the child's interval before stepping, so dt minus the advance is the time the
		/// child did not use. If the interval went from 0.7 to 1.0 on a dt of 0.5, the next child
		/// is entered and stepped with 0.2.
		/// </summary>
		public override void Step(float dt) {
			base.Step(dt);

			if(currentIndex >= actions.Count) {
				return;
			}

			var current = actions[currentIndex] as FiniteTimeAction;
			
			float t = current.interval;
			
			current.Step(dt);
			while(current.isDone) {
				dt -= (current.interval - t);
				
				current.OnExit();
				currentIndex++;
				
				if(currentIndex >= actions.Count) {
					break;
				}
				
				current = actions[currentIndex] as FiniteTimeAction;
				current.OnEnter(target);
				t = current.interval;
				current.Step(dt);
			}
		}
		/// <summary>
		/// Exits only the children that report not done, because finished ones were already exited
		/// in Step.
		/// </summary>
		public override void OnExit() {
			base.OnExit();
			foreach(FiniteTimeAction action in actions) {
				if(!action.isDone) {
					action.OnExit();
				}
			}
		}
	}
}
