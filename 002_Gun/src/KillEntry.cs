/*
 * Fills one kill-feed row with the killer's and victim's names, colours the local player's name
 * cyan, and shows or hides the headshot icon.
 */
using UnityEngine;

public class KillEntry : MonoBehaviour
{
	[SerializeField] 
	private UILabel _playerWhoKilled;
	
	[SerializeField] 
	private UILabel _playerWhoWasKilled;
	
	[SerializeField] 
	private UISprite _headshotIco;

	public void SetData(string playerWhoKilled, string playerWhoWasKilled, string myName, bool wasHeadshot){
		// A fully transparent colour hides the headshot icon without deactivating its object.
		_headshotIco.color = wasHeadshot ? Color.white : new Color(0.0f, 0.0f, 0.0f, 0.0f);

        // Kill only
        if (playerWhoKilled == myName) {
			_playerWhoKilled.color = Color.cyan; // OurPrimary
		}
		else if(playerWhoKilled == "DISCONNECTED") {
			_playerWhoKilled.color = Color.red;
		} else {
			_playerWhoKilled.color = Color.white;
		}
		
		// Death only
		if (playerWhoWasKilled == myName) {
			_playerWhoWasKilled.color = Color.cyan; // OurPrimary
		}
		else {
			_playerWhoWasKilled.color = Color.white;
		}


        _playerWhoKilled.text = playerWhoKilled;
		_playerWhoWasKilled.text = playerWhoWasKilled;
	}
}
