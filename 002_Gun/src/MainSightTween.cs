/*
 * Spins the object around Z forever in random steps with LeanTween: each step adds to the current
 * angle, either a long one of 220 to 319 degrees or a short one of 90 to 149, scaled by
 * rotationScale, eases in and out, starts after a 0.05 to 0.2 second delay, and on completion
 * picks the next step kind with even odds.
 */
using UnityEngine;

public class MainSightTween : MonoBehaviour
{
	public float rotationScale = 1f;
	public float timeScale = 1f;

	private void Start()
	{
		TweenLeft();
	}

	void TweenLeft()
	{
		LTDescr tween = LeanTween.rotateZ(gameObject, gameObject.transform.rotation.eulerAngles.z + rotationScale * (220 + Random.Range(0, 100)), timeScale * (0.7f + Random.Range(0.05f, 0.4f)));
		tween.setEase(LeanTweenType.easeInOutCubic);

		if (Random.Range(0, 2) == 1)
		{
			tween.onComplete = TweenRight;
		}
		else
		{
			tween.onComplete = TweenLeft;
		}

		tween.setDelay(Random.Range(0.05f, 0.2f));
	}

	void TweenRight()
	{
		LTDescr tween = LeanTween.rotateZ(gameObject, gameObject.transform.rotation.eulerAngles.z + rotationScale * (90 + Random.Range(0, 60)), timeScale * (0.5f + Random.Range(0.05f, 0.3f)));
		tween.setEase(LeanTweenType.easeInOutCubic);

		if (Random.Range(0, 2) == 1)
		{
			tween.onComplete = TweenRight;
		}
		else
		{
			tween.onComplete = TweenLeft;
		}

		tween.setDelay(Random.Range(0.05f, 0.2f));
	}
}
