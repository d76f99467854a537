/*
 * Switches the HUD into PvP duel mode by hiding the pause button and health bar and showing the
 * duel score display, then returns that display as an IPvPScore so callers can push scores to it.
 */
using UnityEngine;
using UnityHelpers;

public class GameHud : MonoBehaviour 
{
	[SerializeField]
	private GameObject _Pause=null;
	[SerializeField]
	private GameObject _Healthbar=null;
	[SerializeField]
	private PvPDuelScoreDisplay _PvPDuelScoreDisplay=null;

	public void Awake()
	{
	}
	
	public IPvPScore LoadPvPDuelScoreDisplay()
	{
		_Pause.SetActive(false);
		_Healthbar.SetActive(false);
		_PvPDuelScoreDisplay.gameObject.SetActive(true);
		return _PvPDuelScoreDisplay;
	}
	
}
