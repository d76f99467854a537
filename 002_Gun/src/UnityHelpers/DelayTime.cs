namespace UnityHelpers {
	/// <summary>
	/// Does nothing for its duration; a Sequence uses it to wait.
	/// </summary>
	public class DelayTime : ActionInterval {
		public DelayTime(float _duration) : base(_duration) {
		}
	}
}
