/*
 * Shows the immortality overlay by activating _child on TURN_IMMORTAL_ON and hides it on
 * TURN_IMMORTAL_OFF, listening through Evt from Start until the object is destroyed.
 */
using UnityEngine;

public class PvPImmortalScreenController : MonoBehaviour 
{

	#region events

	public struct Events
	{
		public const string TURN_IMMORTAL_ON = "TurnImmortalOn";
		public const string TURN_IMMORTAL_OFF = "TurnImmortalOff";
    }

	#endregion

	//---------------public and editor variables----------------
    [SerializeField] private GameObject _child;
    
	//---------------default functions-------------------
	
	void Start()
	{
		Evt.Register(Events.TURN_IMMORTAL_ON, EnableImmortalScreen);
		Evt.Register(Events.TURN_IMMORTAL_OFF, DisableImmortalScreen);
	}
	void OnDestroy()
	{
		Evt.Unregister(Events.TURN_IMMORTAL_ON, EnableImmortalScreen);
		Evt.Unregister(Events.TURN_IMMORTAL_OFF, DisableImmortalScreen);
	}

	//---------------myMethods-----------------
	
	private void EnableImmortalScreen()
	{
        // Events that arrive while this object is inactive still toggle _child, since registration
        // lasts until OnDestroy.
        _child.gameObject.SetActive(true);
	}

	private void DisableImmortalScreen()
	{
        _child.gameObject.SetActive(false);
	}
}
