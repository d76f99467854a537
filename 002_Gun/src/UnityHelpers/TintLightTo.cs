/*
 * Lerps the color of the target's Light component from the color read in OnEnter to targetColor.
 */
using UnityEngine;

namespace UnityHelpers {
	public class TintLightTo : ActionInterval {
		public Color targetColor { get; protected set; }
		public Color originalColor { get; protected set; }
		public TintLightTo(Color color, float _duration) : base(_duration) {
			targetColor = color;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			if(newTarget == null) {
				Abort();
				return;
			}
			originalColor = target.GetComponent<Light>().color;
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);

			if(target == null) {
				return;
			}
			// The Light component is looked up again on every update instead of being cached.
			target.GetComponent<Light>().color = Color.Lerp(originalColor, targetColor, timeRate);
		}
	}
}
