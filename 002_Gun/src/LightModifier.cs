/*
 * Rescales the intensity and range of active, static, non-directional lights in the scene, also in
 * edit mode, whenever a multiplier changes. The last applied multipliers are kept in hidden
 * serialized fields.
 */
using UnityEngine;

[ExecuteInEditMode]
[System.Serializable]
public class LightModifier : MonoBehaviour
{
	public float intensityMultiplier = 1f;

	[HideInInspector]
	[SerializeField]
	private float previousIntensity = 1f;

	public float rangeMultiplier = 1f;
	
	[HideInInspector]
	[SerializeField]
	private float previousRange = 1f;

	private void Start()
	{
		// Adopts the current intensity multiplier as the baseline without touching any light; the
		// range baseline keeps its serialized value.
		previousIntensity = intensityMultiplier;
	}

	private void Update()
	{
		// Dividing by the old multiplier and multiplying by the new one scales by new/old; e.g.
		// going from 2 to 0.5 turns 1.6 into 0.4. Values near zero are skipped because the next
		// change divides by them.
		if (!Mathf.Approximately(previousIntensity, intensityMultiplier) && !Mathf.Approximately(intensityMultiplier, 0))
		{
			var lights = FindObjectsOfType<Light>();
			foreach (var item in lights)
			{
				if (item.type == LightType.Directional) continue;
				if (!item.gameObject.isStatic) continue;
				item.intensity /= previousIntensity;
				item.intensity *= intensityMultiplier;
			}
			previousIntensity = intensityMultiplier;
		}

		if (!Mathf.Approximately(previousRange, rangeMultiplier) && !Mathf.Approximately(rangeMultiplier, 0))
		{
			var lights = FindObjectsOfType<Light>();
			foreach (var item in lights)
			{
				if (item.type == LightType.Directional) continue;
				if (!item.gameObject.isStatic) continue;
				item.range /= previousRange;
				item.range *= rangeMultiplier;
			}
			previousRange = rangeMultiplier;
		}
	}
}
