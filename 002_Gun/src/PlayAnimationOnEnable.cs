/*
 * Plays the attached Animation's default clip whenever the object is enabled, if there is one.
 */
using UnityEngine;

public class PlayAnimationOnEnable : MonoBehaviour 
{

	void OnEnable()
	{
		Animation animation = GetComponent<Animation>();
		
		if (animation != null)
		{
			animation.Play();
		}
	}
}
