using UnityEngine;

public class Shake : MonoBehaviour {

	Vector3 originalPosition;
	bool started = false;
	float timer = 0;

	public bool onAwake = false;
	public float onAwakeAfterDelay = 0f;

	public Transform shakeTarget = null;

	public float duration = 0.2f;
	public float strength = 5f;

	public System.Action OnFinished;
	
	void Awake()
	{
		if(shakeTarget == null)
		{
			shakeTarget = transform;
		}
		if(onAwake)
		{
			if(onAwakeAfterDelay > 0f)
			{
				// The shake is delayed, but the target and settings are still fixed at Awake.
				UnityHelpers.Delayed.Call(onAwakeAfterDelay, () =>
				                          {
					StartShake(strength, duration);
				});
			}
			else
			{
				StartShake(strength, duration);
			}
		}
	}
	
	public void StartShake(float _strength = 5f, float _duration = 0.2f) {
		strength = _strength;
		duration = _duration;
		// The resting point is taken when a shake starts from rest, so moving the target during a shake is
		// undone when it ends.
		if (!started) {
			originalPosition = shakeTarget.localPosition;
		}
		started = true;
		timer = 0;
	}

	public void Reset()
	{
		// This puts shakeTarget back at its local resting point if a shake is running.
		if (started && shakeTarget != null) {
			shakeTarget.localPosition = originalPosition;
		}
		started = false;
		timer = 0;
	}

	void Update() {
		if (started == true) {
			timer += Time.deltaTime;
			
			Vector3 circle = Random.onUnitSphere;
			// The z part is dropped so the jitter stays in the XY plane, at most strength units
			// from the rest point.
			circle.Scale(Vector3.right + Vector3.up);
			shakeTarget.localPosition = originalPosition + circle * strength;
			
			if (timer >= duration) {
				shakeTarget.localPosition = originalPosition;
				started = false;

				if(OnFinished != null)
				{
					OnFinished();
				}
			}
		}
	}
}
