/*
 * Death popup for deathmatch. On enable it prices the respawn button against the player's hard
 * currency, hides the killer panel and starts an eleven-step countdown that invokes the registered
 * finish handler at the end. SetData fills a scoreboard of reusable rows and, when the killer's
 * weapon can be identified, shows its icon, name and power. Position updates broadcast during the
 * match rerun SetData with the stored killer name and weapon, which keeps the scoreboard current
 * while the popup is open.
 */
using Gun.PvP;
using System.Collections;
using UnityEngine;

public class PvPPlayerIsDeadDeathmatchPopup : AbstractPopup
{
	public struct Events
	{
		public const string PLAYER_IS_DEAD_POPUP_SHOW = "PvPPlayerIsDeadDeathmatchPopup.PlayerIsDeadIsVisible";
		public const string PLAYER_IS_DEAD_POPUP_HIDE = "PvPPlayerIsDeadDeathmatchPopup.PlayerIsDeadIsNotVisible";
	}
	[SerializeField] private GameObject _entryPrefab;
	[SerializeField] private Transform _container;
	[SerializeField] private UILabel counter;
    [SerializeField] private UILabel _timer;
    [SerializeField] private UIButtonDelegate _buyBtn;
    [SerializeField] private UILabel _costLabel;
	[SerializeField] private GameObject _KilledByGroup;
	[SerializeField] private GameObject _KillerWeaponContainer;
	[SerializeField] private UILabel _KillerWeaponName;
	[SerializeField] private UILabel _KillerWeaponTotalPower;

    private GameObject[] entries;
	private int countdownValue;

    public delegate void OnCountdownFinished();
    public delegate void OnRespawnBtnClicked();
    private OnCountdownFinished action;
    private OnRespawnBtnClicked respawnAction;

	private string _killedBy = string.Empty, _killedWith = string.Empty;

	private void OnEnable()
	{
		// The countdown decrements before drawing, so a start of 11 shows 10 down to 0 and then
		// waits one last second before the finish handler runs.
		countdownValue = 11;
        int cost = PvPSniperMissionDeathmatchBehaviour.respawnHardCurrencyCost;
        // Red cost text marks a respawn the player cannot afford.
        if (cost > UserPreferences.HardCurrency)
        {
            _costLabel.color = Color.red;
        }
        else
        {
            _costLabel.color = Color.white;
        }
        _costLabel.text = cost.ToString();
        _buyBtn.onClickHandler = RespawnAction;
		_KilledByGroup.SetActive(false);
		_killedBy = string.Empty;
		_killedWith = string.Empty;
		StartCoroutine(Countdown());
	}

	/// <summary>
	/// The local name is ignored. isPlaying is passed as true, so this refresh never unloads the
	/// popup.
	/// </summary>
	private void ScoresChanged(PvPSniperMission.ResultEntry[] results, string myName)
	{
		SetData(true, results, _killedBy, _killedWith);
	}

    private void Update()
    {
        if (PvPSyncedTimeCounter.Instance)
        {
            _timer.text = PvPSyncedTimeCounter.Instance.GetTimeValueLeft();

			// Once the synced counter drops below 2, the respawn button is hidden; nothing here
			// shows it again.
			if (PvPSyncedTimeCounter.Instance.CounterValue < 2)
			{
				_buyBtn.gameObject.SetActive(false);
			}
        }
    }
	
	private void Start()
	{
		// Subscriptions are made in Start and removed in OnDestroy, unlike the per-enable setup in
		// OnEnable.
		Evt.Register(Events.PLAYER_IS_DEAD_POPUP_HIDE, Hide);
		Evt<PvPSniperMission.ResultEntry[], string>.Register(PvPPositionIndicatorController.Events.ACTUALIZE_POSITION, ScoresChanged);
	}

	private void OnDestroy()
	{
		Evt.Unregister(Events.PLAYER_IS_DEAD_POPUP_HIDE, Hide);
		Evt<PvPSniperMission.ResultEntry[], string>.Unregister(PvPPositionIndicatorController.Events.ACTUALIZE_POSITION, ScoresChanged);
		base.OnDestroy();
	}

	public void SetData(bool isPlaying, PvPSniperMission.ResultEntry[] results, string killedBy, string killedWith)
	{
		if (isPlaying == false)
		{
			Hide();
		}
		if (entries == null)
		{
			// The entry array is sized on the first call and grown when a later call has more
			// results.
			entries = new GameObject[results.Length];
		}
		else if (entries.Length < results.Length)
		{
			System.Array.Resize(ref entries, results.Length);
		}
		_killedBy = killedBy;
		_killedWith = killedWith;
		WeaponItem killersWeapon = null;
		WeaponSkin killersWeaponSkin = null;
		int totalPower = 100;
		for (int i = 0; i < results.Length; ++i)
		{
			var result = results[i];
			// Only the killer's row is examined, and only when a weapon key was supplied.
			if (string.IsNullOrEmpty(killedWith) == false && result.name == killedBy)
			{
				if (result.primaryWeapon.itemKey == killedWith)
				{
					killersWeapon = result.primaryWeapon;
					killersWeaponSkin = killersWeapon.GetSkinWithId(result.primaryWeaponSkinKey);
					totalPower = result.primaryWeaponPower;
				}
				else if (result.secondaryWeapon.itemKey == killedWith)
				{
					killersWeapon = result.secondaryWeapon;
					killersWeaponSkin = killersWeapon.GetSkinWithId(result.secondaryWeaponSkinKey);
					totalPower = result.secondaryWeaponPower;
				}
				else
				{
					// With no matching key, the weapon is guessed: about 30% secondary and 70%
					// primary. _killedWith is then set to the pick, so later refreshes match it by
					// key and show the same weapon.
					if (UnityEngine.Random.Range(0.0f, 1.0f) > 0.7f)
					{
						killersWeapon = result.secondaryWeapon;
						killersWeaponSkin = killersWeapon.GetSkinWithId(result.secondaryWeaponSkinKey);
						totalPower = result.secondaryWeaponPower;
					}
					else
					{
						killersWeapon = result.primaryWeapon;
						killersWeaponSkin = killersWeapon.GetSkinWithId(result.primaryWeaponSkinKey);
						totalPower = result.primaryWeaponPower;
					}
					_killedWith = killersWeapon.itemKey;
				}
					
			}
			// Rows are created once per index and reused on later calls.
			if (entries[i] == null)
			{
				entries[i] = Instantiate(_entryPrefab, _container, false);
			}
			// The rank is the array position plus one, and the killer's row gets the flag value 1.
			entries[i].GetComponent<PvPScoreEntry>().SetData(i + 1, result.name, result.score.ToString(),
				result.country, result.primaryWeapon, result.primaryWeaponSkinKey,
				(result.name == killedBy) ? 1 : 0, string.Empty);
		}
		// Both the weapon and its skin must resolve; otherwise the error is logged and the panel
		// is hidden.
		if (killersWeapon != null && killersWeaponSkin != null)
		{
			_KilledByGroup.SetActive(true);
			var gearPreview = UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.
				GetOrInstantiateGearPreview(_KillerWeaponContainer);
			var scale = killersWeapon.category == GearItem.GearItemCategory.SNIPER_RIFLE ? 2.5f : 2f;
			gearPreview.Display2DIcon(killersWeapon, killersWeaponSkin,
				GearIconMode.BigResolution | GearIconMode.Glow, scale, 13);
			_KillerWeaponName.text = _KillerWeaponTotalPower.text = string.Empty;
			_KillerWeaponName.text = killersWeapon.gearName.ToUpper();
			_KillerWeaponTotalPower.text = Localization.Get("stattotalpower").ToUpper() + ": " + totalPower +
			                               " / " + killersWeapon.MaxWeaponPower;
		}
		else
		{
			DDebug.LogError("Couldn't display killer's weapon. killedWith = " + killedWith + ", killersWeapon = " 
				+ killersWeapon + ", killersWeaponSkin = " + killersWeaponSkin + ", killedBy = " + killedBy );
			_KilledByGroup.SetActive(false);
		}
	}

    public void SetOnCountdownFinishedAction(OnCountdownFinished action)
    {
        // Removing before adding keeps a single subscription when the same handler is passed
        // again; different handlers still accumulate.
        this.action -= action;
        this.action += action;
    }

    public void SetRespawnAction(OnRespawnBtnClicked action)
    {
        // Replaces any earlier respawn handler.
        respawnAction = action;
    }

	public override void Hide()
	{
		// Hiding unloads the popup through the loader rather than only deactivating it.
		PopupLoader.Instance.UnloadPopup<PvPPlayerIsDeadDeathmatchPopup>();
	}

	private IEnumerator Countdown()
	{
		while (countdownValue > 0)
		{
			--countdownValue;
			ActualizeCountdownValue();
			UpdateData();
			yield return new WaitForSeconds(1.0f);
		}
		if (action != null)
		{
			action();
		}
	}

    private void ActualizeCountdownValue()
	{
		counter.text = countdownValue.ToString();
	}

    private void RespawnAction()
    {
        // The cost colour is rechecked after the handler runs, so it reflects the balance at that
        // point.
        respawnAction.Invoke();
        int cost = PvPSniperMissionDeathmatchBehaviour.respawnHardCurrencyCost;
        if (cost > UserPreferences.HardCurrency)
        {
            _costLabel.color = Color.red;
        }
        else
        {
            _costLabel.color = Color.white;
        }
        _costLabel.text = cost.ToString();
    }

	private void UpdateData()
	{
		var holder = PvPSniperMission.holder;
		var players = holder.GetAllPlayersNicknames();
		var scores = holder.GetAllPlayersScores();
		ResultEntry[] results = new ResultEntry[players.Length];
		for (int i = 0; i < players.Length; ++i)
		{
			results[i].name = players[i];
			results[i].score = scores[i];
		}
	}

	private struct ResultEntry
	{
		public int playerNum;
		public string name;
		public int score;
	}
}
