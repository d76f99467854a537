/*
 * End-of-deathmatch results popup. It fills a list from parallel per-player arrays ordered by
 * placing, counts a win when the local player is first, and fades out before unloading itself.
 */
using UnityEngine;
using System.Linq;
using UnityHelpers;

public class PvPDeathmatchFinishedPopup : AbstractPopup
{
	private PvPScoreEntry[] _entries;
	[SerializeField] private GameObject _entryPrefab;
	[SerializeField] private Transform _container;
	[SerializeField] private UIButtonDelegate _btn;

    private int localPlayerMedals;

	private System.Action action;

	public void SetData(string[] names, int[] scores, string[] countries, WeaponItem[] primaryWeapons, string[] primarySkinsKeys, string myName, int[] medals)
	{
	    UnityHelpers.FadeUIPanelTo fade = new FadeUIPanelTo(1f, 0.25f);
		fade.Start(this.gameObject);

        // Requires myName to appear in names; otherwise IndexOf returns -1 and the array access
        // throws.
        localPlayerMedals = medals[names.ToList().IndexOf(myName)];
        
        for (int i = 0; i < names.Length; i++)
		{
			// Index 0 is first place, so this branch runs only when the local player won.
			if (names[i] == myName && i == 0)
			{
				AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.win10pvp, 1);
				AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.win100pvp, 1);
				AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.win1000pvp, 1);
                
				AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.win10pvp);
				AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.win100pvp);
				AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.win1000pvp);

                Evt.Dispatch("PvpWon");
			}
			GameObject entry = (GameObject)Instantiate(_entryPrefab, _container, false);
			// Rows are numbered from 1, and every row whose name equals myName receives 3 instead
			// of 0 as the seventh argument.
			entry.GetComponent<PvPScoreEntry>().SetData(i + 1, names[i], scores[i].ToString(), countries[i], primaryWeapons[i], primarySkinsKeys[i], (names[i] == myName) ? 3 : 0, medals[i].ToString());
		}
	}

	public override void Hide()
	{
		FadeUIPanelTo fade = new FadeUIPanelTo(0f, 0.4f);
		UnityHelpers.Call call = new Call(() =>
		{
			PopupLoader.Instance.UnloadPopup<PvPDeathmatchFinishedPopup>();
		});
		// The unload call runs only after the fade finishes, so the popup fades before it is
		// removed.
		var sequence = new UnityHelpers.Sequence(fade, call);
		sequence.Start(this.gameObject);
	}

	public void SetOnClickAction(System.Action action)
	{
		// Assigning the handler again keeps a single handler, and the new action replaces any
		// earlier one.
		_btn.onClickHandler = ButtonClicked;
		this.action = action;
	}

	private void ButtonClicked()
	{
		if (action != null)
		{
			action();
		}
	}
}
