using System;
using UnityEngine;

namespace UnityHelpers {
	/// <summary>
	/// Moves the world position by an offset; each axis may have its own curve of the time rate
	/// (null is linear), so an eased y over a linear x and z bends the path into an arc.
	/// </summary>
	public class MoveBy : ActionInterval {
		private Transform _cachedTransform;
		private Vector3 offset;
		private Vector3 originalPosition;
		private Func<float, float> easeX, easeY, easeZ;
		public MoveBy(Vector3 _offset, float _duration, Func<float, float> _easeX, Func<float, float> _easeY, Func<float, float> _easeZ) : base(_duration) {
			offset = _offset;
			easeX = _easeX;
			easeY = _easeY;
			easeZ = _easeZ;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			if(newTarget == null) {
				Abort();
				return;
			}
			_cachedTransform = target.transform;
			originalPosition = _cachedTransform.position;
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);

			if(target == null) {
				return;
			}
			_cachedTransform.position = originalPosition + new Vector3(
				offset.x * (easeX != null ? easeX(timeRate) : timeRate),
				offset.y * (easeY != null ? easeY(timeRate) : timeRate),
				offset.z * (easeZ != null ? easeZ(timeRate) : timeRate));
		}
	}
}
