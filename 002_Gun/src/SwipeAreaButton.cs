/*
 * Passes nonzero drag deltas to the camera controller and, when a debug label is set, prints each
 * delta and the running total since the last press. A press resets both the total and
 * dragHappened, which becomes true once the total's length exceeds 30.
 */
using UnityEngine;

public class SwipeAreaButton : MonoBehaviour
{
	public GameObject CameraControllerOwner;
	private CameraController cameraController;
	private bool dragHappened = false;
	private Vector2 accumulatedDelta = Vector2.zero;
	
	public UILabel swipeLabel;

	void Start()
	{
		if(CameraControllerOwner == null)
		{
			DDebug.LogError("Player weapon owner was not set.");
			return;
		}

		cameraController = CameraControllerOwner.GetComponent<CameraController>();
	}
	
	private void OnPress(bool isDown)
	{
		if(isDown)
		{
			dragHappened = false;
			accumulatedDelta = Vector2.zero;
		}
	}

	private void OnDrag(Vector2 delta)
	{
		accumulatedDelta += delta;

		if(delta != Vector2.zero)
		{
			cameraController.AddDrag(delta);

			if(swipeLabel != null)
			{
				swipeLabel.text = "D = " + delta.ToString() + " AC = " + accumulatedDelta.ToString() + " DRAG ";
			}
		}
		else
		{
			if(swipeLabel != null)
			{
				swipeLabel.text = "D = " + delta.ToString() + " AC = " + accumulatedDelta.ToString();
			}
		}
		
		if(dragHappened)
		{
			return;
		}
		
		// Comparing squared lengths avoids a square root: the limit is 900, so a total of (20,25)
		// gives 1025 and counts as a drag.
		if(accumulatedDelta.sqrMagnitude > 30 * 30)
		{
			dragHappened = true;
		}
	}
}
