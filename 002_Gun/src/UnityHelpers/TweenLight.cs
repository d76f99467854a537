/*
 * Lerps a Light's color, range and intensity together from the values captured in OnEnter toward
 * their targets.
 */
using UnityEngine;

namespace UnityHelpers {
	public class TweenLight : ActionInterval {
		private Light _cachedLight;
		public Color targetColor { get; protected set; }
		public Color originalColor { get; protected set; }
		public float targetRange { get; protected set; }
		public float originalRange { get; protected set; }
		public float targetIntensity { get; protected set; }
		public float originalIntensity { get; protected set; }
		public TweenLight(Color color, float range, float intensity, float _duration) : base(_duration) {
			targetColor = color;
			targetRange = range;
			targetIntensity = intensity;
		}
		public override void OnEnter(GameObject newTarget) {
			base.OnEnter(newTarget);
			if(newTarget == null) {
				Abort();
				return;
			}
			// The Light is cached once here, and every later update writes to this same component.
			_cachedLight = target.GetComponent<Light>();
			originalColor = _cachedLight.color;
			originalRange = _cachedLight.range;
			originalIntensity = _cachedLight.intensity;
		}
		public override void Update(float timeRate) {
			base.Update(timeRate);

			if(target == null) {
				return;
			}
			_cachedLight.color = Color.Lerp(originalColor, targetColor, timeRate);
			// Each value is interpolated with the same clamped timeRate. For example, a range
			// going from 10 to 20 reads 12.5 at timeRate 0.25.
			_cachedLight.range = Mathf.Lerp(originalRange, targetRange, timeRate);
			_cachedLight.intensity = Mathf.Lerp(originalIntensity, targetIntensity, timeRate);
		}
	}
}
