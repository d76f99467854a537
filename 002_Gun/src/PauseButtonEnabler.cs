/*
 * Dispatches the events that unlock or lock the game HUD.
 */
using UnityEngine; 

public class PauseButtonEnabler : MonoBehaviour  {
	
	public PauseButtonEnabler() {
	}
	
	private void Enable() {
		Evt.Dispatch("UnlockGameHUD");
	}
	
	private void Disable() {
		Evt.Dispatch("LockGameHUD");
	}
}
