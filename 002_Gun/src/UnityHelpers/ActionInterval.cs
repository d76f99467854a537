using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Runs over its duration: each step adds the elapsed time and hands Update the rate 0..1; a
	/// zero duration gets one Update(1) on its first step.
	/// </summary>
	public class ActionInterval : FiniteTimeAction {
		private bool stepped;
		public ActionInterval(float _duration) {
			// A negative length (a delay already past) counts as zero.
			duration = Mathf.Max(0f, _duration);
		}
		public override bool isDone {
			get {
				return stepped && interval >= duration;
			}
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			interval = 0f;
			stepped = false;
		}
		public override void Step(float dt) {
			if(!CheckIntegrity()) {
				return;
			}
			if(pause) {
				return;
			}
			stepped = true;
			// Clamped at the duration, so a caller can tell how much of dt was used (Sequence and
			// RepeatForever hand the rest on).
			interval = Mathf.Min(interval + dt, duration);
			Update(duration > 0f ? interval / duration : 1f);
		}
		public virtual void Update(float timeRate) {
		}
		protected static void MarkAsChangedRecursive(GameObject obj) {
			UIWidget widget = obj.GetComponent<UIWidget>();
			if(widget != null) {
				widget.MarkAsChanged();
			}
			foreach(Transform child in obj.transform) {
				MarkAsChangedRecursive(child.gameObject);
			}
		}
	}
}
