using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Runs a delegate after a delay, on the given target so that aborting the target cancels it.
	/// </summary>
	public static class Delayed {
		public static Sequence Call(float delay, UnityHelpers.Call.Delegate del, GameObject target = null) {
			Sequence sequence = new Sequence(new DelayTime(delay), new UnityHelpers.Call(del));
			sequence.Start(target);
			return sequence;
		}
	}
}
