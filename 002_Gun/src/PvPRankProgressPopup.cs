using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;
using Gun.PvP;
using Gun.FirebaseManagment;

/// <summary>
/// Popup shown after a PvP match: animates rank progress, applies the match's medals and currencies
/// to UserPreferences, and grants promotion rewards once per rank.
/// </summary>
public class PvPRankProgressPopup : AbstractPopup {
	#region Public Fields
	[SerializeField]
	private UIProgressBar progressBar;
	[SerializeField]
	private Animator currentRankAnimator;
	[SerializeField]
	private UILabel rankProgressLabelTop;
	[SerializeField]
	private UILabel rankProgressLabelBottom;
	[SerializeField]
	private UISprite currentRankIcon;
	[SerializeField]
	private UISprite nextRankIcon;
	[SerializeField]
	private UILabel currentRankNumber;
	[SerializeField]
	private UILabel nextRankNumber;
	[SerializeField]
	private UILabel goldReward;
	[SerializeField]
	private UIGrid rewardsGrid;
	[SerializeField]
	private List<PvPRankReward> rankRewards;
	[SerializeField]
	private UIButtonDelegate exitToMenuButton;
	[SerializeField]
	private UIButtonDelegate playAgainButton;
	[SerializeField]
	private GameObject rewardsAlreadyClaimed;
	#endregion

	#region Public Methods
	void Update() {
#if UNITY_EDITOR
		if (Input.GetKey(KeyCode.T)) {
			var currentRank = PvPRankManager.Instance.GetCurrentRankData();
			SetData(3000, currentRank.goldPerMatch, currentRank.eaglePerMatch);
		}

		if (Input.GetKey(KeyCode.R)) {
			UserPreferences.PvPScore = 0;
		}
#endif
	}

	/// <summary>
	/// pointsToAdd is passed by ref but never reassigned here, so SetData still sees its own value
	/// afterwards.
	/// </summary>
	void InitializePopup(ref int pointsToAdd) {
		DisableButtons();
		ActualizeCurrentPoints();
		DisplayCurrentData();         
		// The "MedalsToAnimate" object is the label clone made by PvPScoreEntry for the row with
		// colorVal 3; it may not exist.
		var medalsToAnimate = GameObject.Find("MedalsToAnimate");

		if (pointsToAdd > 0) {
			Evt<int>.Dispatch("MedalsClaimed", pointsToAdd);
		}

		// Scheduled before the null check so the clone is removed within 10 seconds even if the
		// tween never completes.
		Destroy(medalsToAnimate, 10.0f);
		if (medalsToAnimate) {
			var tweenDescr = LeanTween.move(medalsToAnimate, currentRankIcon.transform.position + Vector3.left * 0.5f, 1);
			LeanTween.scale(medalsToAnimate, Vector3.one * 2, 1);
			tweenDescr.setEase(LeanTweenType.easeInOutCubic);
			var currentRank = PvPRankManager.Instance.GetCurrentRankData();
			var nextRank = PvPRankManager.Instance.GetNextRankData();
			var rankUpRank = PvPRankManager.Instance.GetRankFromNumber(nextRank.ID + 1);
			var currentPoints = UserPreferences.PvPScore;
			var pointsBetweenRanks = nextRank.req - currentRank.req;
			// Progress is computed from the score before this match's points are added, e.g. req
			// 100 and 200 with 150 points gives 0.5.
			float currentProgress = (float)(currentPoints - currentRank.req) / (float)pointsBetweenRanks;
			// Adding 60 points to that example gives 0.5 + 0.6 = 1.1, which triggers the rank-up
			// branch below.
			var destinationProgress = currentProgress + ((float)pointsToAdd / (float)pointsBetweenRanks);               
			tweenDescr.onComplete = () => {
				Destroy(medalsToAnimate, 0.1f);

				if (destinationProgress >= 1) {                    
					currentRankAnimator.SetTrigger("RankUp");
					currentRankIcon.spriteName = nextRank.rankBadge;
					currentRankNumber.text = nextRank.RankNumber;
					nextRankIcon.spriteName = rankUpRank.rankBadge;
					nextRankNumber.text = rankUpRank.RankNumber;                    
				} else {
					currentRankAnimator.SetTrigger("Start");
				}
			};
		}

		// Only the exit button gets a handler here; both buttons stay hidden until EnableButtons
		// runs.
		exitToMenuButton.onClickHandler = ExitToMenu;
	}

	void EnableButtons() {
		exitToMenuButton.gameObject.SetActive(true);
		playAgainButton.gameObject.SetActive(true);            
	}

	void DisableButtons() {
		exitToMenuButton.gameObject.SetActive(false);
		playAgainButton.gameObject.SetActive(false);            
	}

	/// <summary>
	/// Applies the match result: shows ranks, animates progress, then writes score, currencies and
	/// max score to UserPreferences.
	/// </summary>
	public void SetData(int pointsToAdd, int matchRewardGold, int matchRewardEagles) {
		var currentRank = PvPRankManager.Instance.GetCurrentRankData();
		var nextRank = PvPRankManager.Instance.GetNextRankData();

		if (PvPRankManager.Instance.RankHasBeenTaken(currentRank)) {
			rewardsAlreadyClaimed.SetActive(true);
		} else {
			rewardsAlreadyClaimed.SetActive(false);
		}

		currentRankIcon.spriteName = currentRank.rankBadge;
		currentRankNumber.text = currentRank.RankNumber;
		nextRankIcon.spriteName = nextRank.rankBadge;
		nextRankNumber.text = nextRank.RankNumber;
		goldReward.text = matchRewardGold.ToString();
		InitializePopup(ref pointsToAdd);
		var currentPoints = UserPreferences.PvPScore;
		// finalScore keeps the uncapped total so PvPMaxScore can exceed the next rank's
		// requirement.
		var finalScore = currentPoints + pointsToAdd;
        

		//Delay theupdate of labels to ensure the medals are visible
		UnityHelpers.Delayed.Call(0.5f, () => {
			ActualizeCurrentPoints();
		});

		// Zero or negative when nextRank.req does not exceed currentRank.req, which makes the
		// float divisions below yield infinity or NaN.
		var pointsBetweenRanks = nextRank.req - currentRank.req;
		float currentProgress = (float)(currentPoints - currentRank.req) / (float)pointsBetweenRanks;
		var destinationProgress = currentProgress + ((float)pointsToAdd / (float)pointsBetweenRanks);

		//Check rank Up
		//Add rank up rewards
		if (destinationProgress >= 1) {
			// Caps the stored gain at the next rank's threshold, so surplus points in a rank-up
			// match are not carried over.
			pointsToAdd = nextRank.req - currentPoints;
			destinationProgress = 1;

			// Runs after the 1 second bar tween and the 0.5 second label refresh, so "RANK UP!"
			// replaces the label text last.
			UnityHelpers.Delayed.Call(2, delegate() {
				rankProgressLabelTop.text = "RANK UP!";
				rankProgressLabelTop.color = Color.white;
				progressBar.value = 0;

				if (!PvPRankManager.Instance.RankHasBeenTaken(currentRank)) {
					PvPRankManager.Instance.CheckAchievement();
					// Buttons stay hidden until the reward claim invokes EnableButtons, so the
					// player cannot leave mid-claim.
					PvPPromotionReward.Claim(currentRank, EnableButtons);
				} else {                    
					EnableButtons();
				}
			});
		} else {
			EnableButtons();
		}

		// Score is written after the progress values were computed from the old score; swapping
		// the order would double-count the gain.
		UserPreferences.PvPScore += pointsToAdd;
		UserPreferences.SoftCurrency += matchRewardGold;
		UserPreferences.HardCurrency += matchRewardEagles;

		UserPreferences.PvPMaxScore = (finalScore <= UserPreferences.PvPMaxScore) ? UserPreferences.PvPMaxScore : finalScore;

		SendNewScores(pointsToAdd);
		var progressValue = new UnityHelpers.UpdateValue(currentProgress, destinationProgress, 1f, delegate(float currentValue) {
			progressBar.value = currentValue;
		});
		var seq = new UnityHelpers.Sequence(progressValue);
		seq.Start(this.gameObject);
	}

	/// <summary>
	/// Posts the saved total (pointsToAdd is already in it) with the name and the equipped weapons and
	/// skins to the PvP board; the Db saves only for a signed-in user.
	/// </summary>
	void SendNewScores(int pointsToAdd) {
		FirebaseManager firebase = FirebaseManager.Instance;
		if (firebase == null || firebase.Db == null)
			return;

		WeaponItem secondaryWeapon = EquipmentManager.Instance.GetSecondaryWeapon();
		WeaponItem primaryWeapon = EquipmentManager.Instance.GetPrimaryWeapon();
		firebase.Db.SavePvPLeaderboardScore(new FirebaseDbNodes.PvPLeaderboardScore(firebase.UserId, UserPreferences.PvPScore, firebase.Username,
			secondaryWeapon.itemKey, PersistentDataAccessors.GetEquippedSkin(secondaryWeapon.itemKey),
			primaryWeapon.itemKey, PersistentDataAccessors.GetEquippedSkin(primaryWeapon.itemKey)));
	}

	void ExitToMenu() {
		UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.RemoveGearObjectsData();
		SceneLoader.Instance.LoadMainMenu("sniperPvP");
		PopupLoader.Instance.HidePopup<PvPRankProgressPopup>();
	}

	/// <summary>
	/// Labels read the saved score each time, so the delayed call shows the total written in
	/// SetData.
	/// </summary>
	void ActualizeCurrentPoints() {
		var nextRank = PvPRankManager.Instance.GetNextRankData();
		var currentPoints = UserPreferences.PvPScore;
		rankProgressLabelTop.text = string.Format("{0} " + Localization.Get("medalsTotal"), currentPoints);
		rankProgressLabelBottom.text = string.Format("{0} " + Localization.Get("medalsTo") + " [{1}]{2}[-]", nextRank.req - currentPoints, nextRank.color.ToHexString(), nextRank.LocalizedName);
	}

	void DisplayCurrentData() {
		var currentRank = PvPRankManager.Instance.GetCurrentRankData();
		var nextRank = PvPRankManager.Instance.GetNextRankData();
		var currentPoints = UserPreferences.PvPScore;
		var pointsBetweenRanks = nextRank.req - currentRank.req;
		float currentProgress = (float)(currentPoints - currentRank.req) / (float)pointsBetweenRanks;
		progressBar.value = currentProgress;

		// Assumes rankRewards has at least as many slots as the rank has promotion rewards; extra
		// slots are hidden below.
		for (int i = 0; i < currentRank.promotionRewards.Count; i++) {
			var reward = currentRank.promotionRewards[i];
			rankRewards[i].SetData(reward);
		}

		for (int i = currentRank.promotionRewards.Count; i < rankRewards.Count; i++) {
			rankRewards[i].HideSlot();
		}

		rewardsGrid.enabled = true;
		rewardsGrid.Reposition();
	}

	public override void Hide () {
		PopupLoader.Instance.UnloadPopup<PvPRankProgressPopup>();
	}
	#endregion
}
