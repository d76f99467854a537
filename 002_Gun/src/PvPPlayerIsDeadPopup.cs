/*
 * Death popup with three text labels set by callers: the killer, the living-player count and debug
 * info. Hiding unloads it through the popup loader.
 */
using UnityEngine;

public class PvPPlayerIsDeadPopup : AbstractPopup
{
	[SerializeField] private UILabel _killedByInfo;
	[SerializeField] private UILabel _livingPlayersCounter;
	[SerializeField] private UILabel _debugInfo;

	public void SetData(string killedBy, string playersCounter)
	{
		_killedByInfo.text = killedBy;
		_livingPlayersCounter.text = playersCounter;
	}

	public void SetDebugData(string data)
	{
		_debugInfo.text = data;
	}

	public override void Hide()
	{
		PopupLoader.Instance.UnloadPopup<PvPPlayerIsDeadPopup>();
	}
}
