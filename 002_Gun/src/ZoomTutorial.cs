/*
 * Shows a tutorial animation when the ShowSniperTutorial event fires, and hides it once the camera
 * zoom factor passes 0.1.
 */
using UnityEngine;

public class ZoomTutorial : MonoBehaviour
{
	public Animator animator;
	
	private int showAnimHash;
	private bool showing;
	
	void Start () 
	{
		showAnimHash = Animator.StringToHash("Show");
		EvtBase<EvtDelegate>.Register("ShowSniperTutorial", Show);
		showing = false;
		animator.gameObject.SetActive(false);
	}
	
	void Update()
	{
		if(showing && CameraZoomController.ZoomFactor > 0.1f)
		{
			Hide();
		}
	}
	
	void OnDestroy()
	{
		EvtBase<EvtDelegate>.Unregister("ShowSniperTutorial", Show);
	}
	
	void Show()
	{
		animator.gameObject.SetActive(true);
		animator.SetBool(showAnimHash, true);
		showing = true;
	}
	
	/// <summary>
	/// Hide only clears the animator flag and leaves the object active, so the next Show reuses it.
	/// </summary>
	void Hide()
	{
		animator.SetBool(showAnimHash, false);
		showing = false;
	}
}
