/*
 * Slerps the target's rotation from the quaternion captured in OnEnter to targetRotation.
 */
using UnityEngine;

namespace UnityHelpers {
	public class RotateQuaternionSpherically : ActionInterval {
		/// <summary>
		/// This flag picks both the rotation that is captured and the rotation that is written, so
		/// both always refer to the same space: local when set, world otherwise.
		/// </summary>
		private bool local;
		private Transform _cachedTransform;
		public Quaternion targetRotation { get; protected set; }
		public Quaternion originalRotation { get; protected set; }
		public RotateQuaternionSpherically(Quaternion rotation, float _duration, bool _local = false) : base(_duration) {
			targetRotation = rotation;
			local = _local;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			if(newTarget == null) {
				Abort();
				return;
			}
			_cachedTransform = target.transform;
			originalRotation = !local ? _cachedTransform.rotation : _cachedTransform.localRotation;
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);

			if(target == null) {
				return;
			}
			if(local) {
				// Quaternion.Slerp clamps timeRate to 0..1 and follows the shorter arc between the
				// two rotations.
				_cachedTransform.localRotation = Quaternion.Slerp(originalRotation, targetRotation, timeRate);
			} else {
				_cachedTransform.rotation = Quaternion.Slerp(originalRotation, targetRotation, timeRate);
			}
		}
	}
}
