/*
 * Boost icon on the HUD: a boost dispatches SHOW_INDICATOR with its sprite, the icon turns
 * visible, and a delayed call clears it after ten seconds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gun.PvP
{
	public class PvPBoostIndicator : MonoBehaviour 
	{
		//---------------public and editor variables----------------

		#region events

		public struct Events
		{
			public const string SHOW_INDICATOR = "PvPBoostIndicator.ShowIndicator";
			public const string HIDE_INDICATOR = "PvPBoostIndicator.HideIndicator";
		}

		#endregion
		
		[SerializeField] private Image _ico;
		
		//---------------default functions-------------------
		
		void Start()
		{
			Evt<Sprite>.Register(Events.SHOW_INDICATOR, ShowIndicator);
			Evt.Register(Events.SHOW_INDICATOR, HideIndicator);
		}

		void OnDestroy()
		{
			Evt<Sprite>.Unregister(Events.SHOW_INDICATOR, ShowIndicator);
			Evt.Unregister(Events.SHOW_INDICATOR, HideIndicator);
		}
		//---------------myMethods-----------------
		
		void ShowIndicator(Sprite sprite)
		{
			_ico.sprite = sprite;
			// White with full alpha shows the sprite in its own colors.
			_ico.color = new Color(1,1,1,1);
			
			UnityHelpers.Delayed.Call(10f, HideIndicator);
		}


		void HideIndicator()
		{
			// A fully transparent color hides the icon while the Image itself stays active.
			_ico.color = new Color(0,0,0,0);
		}
	}
}
