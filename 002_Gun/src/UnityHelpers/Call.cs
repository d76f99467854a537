using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Calls its delegate on each step; a Sequence steps it once, a Schedule every frame.
	/// </summary>
	public class Call : ActionInstant {
		public delegate void Delegate();
		private Delegate callback;
		public Call(Delegate del) {
			callback = del;
		}
		public override void Step(float dt) {
			if(!CheckIntegrity()) {
				return;
			}
			// Marked done before the call, so a delegate that throws does not fire again.
			base.Step(dt);
			if(callback != null) {
				callback();
			}
		}
	}
}
