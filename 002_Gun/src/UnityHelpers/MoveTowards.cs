using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Homes in on a moving transform (plus an offset) so as to reach it at the end; if the
	/// transform is destroyed, its last position is kept as the goal.
	/// </summary>
	public class MoveTowards : ActionInterval {
		private Transform _cachedTransform;
		private Transform followed;
		private Vector3 offset;
		private Vector3 destination;
		private Vector3 originalPosition;
		public MoveTowards(Transform _followed, float _duration, Vector3 _offset) : base(_duration) {
			followed = _followed;
			offset = _offset;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			if(newTarget == null) {
				Abort();
				return;
			}
			_cachedTransform = target.transform;
			originalPosition = _cachedTransform.position;
			destination = originalPosition;
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);

			if(target == null) {
				return;
			}
			if(followed != null) {
				destination = followed.position + offset;
			}
			_cachedTransform.position = Vector3.Lerp(originalPosition, destination, timeRate);
		}
	}
}
