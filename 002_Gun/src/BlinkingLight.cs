/*
 * Flickers the attached Light without end. Each step tweens it to a random strength between
 * minStrength and maxStrength over a random time between minDelta and maxDelta, and then a Call
 * starts the next step. OnDestroy aborts the running sequence, which ends the chain.
 */
using UnityEngine;
using UnityHelpers;

public class BlinkingLight : MonoBehaviour
{
	Light lightRef;

	Sequence sequence;

	public float minDelta = 0.05f;
	public float maxDelta = 0.15f;
	public float minStrength = 0.1f;
	public float maxStrength = 1.2f;

	void Start()
	{
		lightRef = GetComponent<Light>();
		RepeatBlink();
	}

	void RepeatBlink()
	{
		if(gameObject == null)
			return;
		
		float time = Random.Range(minDelta, maxDelta);
		sequence = new Sequence(new TweenLight(lightRef.color, lightRef.range, Random.Range(minStrength, maxStrength), time), new Call(delegate
       	{
			RepeatBlink();
		}));

		sequence.Start(gameObject);
	}

	void OnDestroy()
	{
		if(sequence != null)
		{
			sequence.Abort();
			sequence = null;
		}
	}
}
