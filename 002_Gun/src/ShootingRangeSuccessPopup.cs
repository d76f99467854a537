using UnityEngine;
using UnityHelpers;
using Gun.GameModes.ShootingRange;

/// <summary>
/// Summary of a finished shooting range run: the holes shot in the target, the score (points, or
/// the time in time missions) and the reward, then a button back to the shooting range screen.
/// </summary>
public class ShootingRangeSuccessPopup : AbstractPopup
{
    [SerializeField] private UILabel scoreLabel;
    [SerializeField] private UILabel rewardLabel;
    [SerializeField] private TargetHolesAnimation targetAnimation;
    [SerializeField] private UIButtonDelegate continueButton;

    /// <summary>
    /// Shown at once, over any queued popup: it closes the mission.
    /// </summary>
    public void Show()
    {
        base.Show(false);
        gameObject.SetActive(true);

        ShootingRangeMissionScene missionScene = PlayShootingRangeScreen.SelectedMission;
        ShootingRangeLeaderboardScoreView.Score.ScoreFormatting formatting = missionScene != null
            ? missionScene.ScoreFormatting
            : ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.points;

        // Time scores are in milliseconds, as the leaderboards keep them.
        int score = formatting == ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.points
            ? Mathf.FloorToInt(ShootingRangeScore.ActiveInstance.Score)
            : (int)(MissionTimer.ActiveInstance.Time * 1000);
        int reward = ChallengeBalance.instance.currentMission.GetMainReward();

        continueButton.onClickHandler = OnContinueClicked;
        targetAnimation.AnimateTarget(scoreLabel, rewardLabel, score, reward, formatting);

        FadeUIPanelTo fade = new FadeUIPanelTo(1f, 0.25f);
        Sequence sequence = new Sequence(fade, new Call(OnIntroFinish));
        sequence.Start(gameObject);
    }

    public override void Hide()
    {
        FadeUIPanelTo fade = new FadeUIPanelTo(0f, 0.25f);
        Call call = new Call(() =>
        {
            OnOutroFinish();
            PopupLoader.Instance.UnloadPopup<ShootingRangeSuccessPopup>();
        });
        Sequence sequence = new Sequence(fade, call);
        sequence.Start(gameObject);
    }

    private void OnContinueClicked()
    {
        Hide();
        SceneLoader.Instance.LoadMainMenu("shootingRange", true);
    }
}
