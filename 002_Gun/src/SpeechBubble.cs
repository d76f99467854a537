/*
 * Drives an enemy speech bubble. Its properties forward size, text and font size to the sprite and
 * label. Show toggles the animator's "Show" bool and plays a sound when the bubble appears, and
 * Update hides the bubble once its enemy is no longer alive. The bubble destroys itself when
 * "ChallengeStarted" is dispatched.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpeechBubble : MonoBehaviour
{
	public UISprite  bubble;
	public UILabel   textLabel;
	public AudioClip bubbleSound;
	public Transform pointer;
	public Vector3   pointerOffset;

	[HideInInspector]
	public Enemy enemy;

	private const float BUBBLE_SOUND_VOLUME = 0.8f;

	private Animator animator;
	private bool isShowing;
	private Vector3 startingPointerPosition;
    
	int showAnimHash = Animator.StringToHash("Show");

	public int Width
	{
		get{ return bubble.width; }
		set{ bubble.width = value; }
	}

	public int Height
	{
		get{ return bubble.height; }
		set{ bubble.height = value; }
	}

	public string Text
	{
		get{ return textLabel.text; }
		set{ textLabel.text = value; }
	}

	public int FontSize
	{
		get{ return textLabel.fontSize; }
		set{ textLabel.fontSize = value; }
	}

	public Vector3 PointerOffset
	{
		// The offset is added to the pointer position captured in Awake, so setting it repeatedly
		// replaces the offset instead of accumulating it.
		set{ pointer.localPosition = startingPointerPosition + value; }
	}
	
	void Awake()
	{
		animator = GetComponent<Animator>();
		startingPointerPosition = pointer.localPosition;
		Evt.Register("ChallengeStarted", OnMissionStarted);
	}

	void OnDestroy()
	{
		Evt.Unregister("ChallengeStarted", OnMissionStarted);
	}

	void OnMissionStarted()
	{
		Destroy(gameObject);
	}

	public void Show(bool show = true)
	{
		// Repeated calls with the same value do nothing, so the sound plays only on a change from
		// hidden to shown.
		if (isShowing != show)
		{
			isShowing = show;
			animator.SetBool(showAnimHash, show);

			if (show)
			{
				AudioSource.PlayClipAtPoint(bubbleSound, gameObject.transform.position, BUBBLE_SOUND_VOLUME);
			}
		}
	}
	
	void Update()
	{
		// hide if enemy has died
		if(enemy != null && !enemy.alive)
		{
			Show(false);
		}
	}
}
