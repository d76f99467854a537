/*
 * At start, appends an animation event at the very end of the animator's second clip, which needs
 * at least two clips. The event calls CleanDecalsEvent, which tells the linked target board to
 * clean itself.
 */
using UnityEngine;

public class TargetPracticeAnimEvent : MonoBehaviour
{
	[SerializeField]
	private AnimatedTargetBoard TargetPractice;

	public void Start()
	{
		AnimationClip clip;
		Animator component = GetComponent<Animator>();
		clip = component.runtimeAnimatorController.animationClips[1];
		AnimationEvent animationEvent = new AnimationEvent();
		animationEvent.functionName = "CleanDecalsEvent";
		animationEvent.time = clip.length;
		clip.AddEvent(animationEvent);
	}

	public void CleanDecalsEvent(int i)
	{
		TargetPractice.CleanTargetBoard();
	}
}
