/*
 * Lerps a number from fromValue to toValue over the duration and hands each result to a delegate,
 * so it needs no target object.
 */
using UnityEngine;

namespace UnityHelpers {
	public class UpdateValue : ActionInterval {
		public delegate void UpdateValueDelegate(float val);
		private bool _timeScaleIndependent = false;
		private UpdateValueDelegate _set;
		public float toValue { get; protected set; }
		public float fromValue { get; protected set; }

		public UpdateValue(float _from, float _to, float _duration, UpdateValueDelegate _del, bool timeScaleIndependent = false) : base(_duration) {
			toValue = _to;
			fromValue = _from;
			_set = _del;
			_timeScaleIndependent = timeScaleIndependent;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);
			_set(Mathf.Lerp(fromValue, toValue, timeRate));
		}
		public override void Step(float dt) {
			// When this is set, dt is divided by TimeScale.scale, so 0.01 at a scale of 0.5
			// becomes 0.02. A scale of zero steps by 0.
			if(_timeScaleIndependent) {
				float currentTimeScale = TimeScale.scale;
				base.Step(currentTimeScale != 0 ? dt / currentTimeScale : 0f);
			} else {
				base.Step(dt);
			}
		}
	}
}
