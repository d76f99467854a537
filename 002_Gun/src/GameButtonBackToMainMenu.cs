/*
 * Clicking exits to the main menu through the player manager, passing false.
 */
using UnityEngine;
using UnityHelpers;

public class GameButtonBackToMainMenu : MonoBehaviour
{
	private void OnClick()
	{	
		MonoSingleton<PlayerManager>.instance.ExitToMainMenu(false);
	}
}
