/*
 * Shows achievement cards for the signed-in player. AchievementsTab waits for the local user to
 * authenticate and starts both AchievementManager downloads, data and descriptions. Once neither
 * is still downloading, it calls Show on every AchievementView it collected. Each view picks one
 * key from its achievementLevels list and fills the labels, progress bar, reward icon, claim
 * button and medal panels from AchievementManager. Claiming a reward shows the view again after a
 * short delay. When any of the three lookups for a key returns null, the view shows a secret
 * placeholder instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AchievementView : MonoBehaviour
{
    /// <summary>
    /// Medal positions in achievementLevels; the multi-level branch reads indexes 0 to 2, which
    /// exist because that branch needs more than two keys.
    /// </summary>
    const int bronzeMedalIndex = 0;
    const int silverMedalIndex = 1;
    const int goldMedalIndex = 2;

    /// <summary>
    /// Keys ordered from bronze upward; Show reads First() or Last(), so an empty list throws
    /// there.
    /// </summary>
    public List<AchievementManager.AchievementKeys> achievementLevels;

    public GameObject singleMedalPanel;

    public GameObject multipleMedalPanel;

    public GameObject hiddenPanel;

    public GameObject bronzeMedal;

    public GameObject silverMedal;

    public GameObject goldMedal;

    public GameObject goldMedalSingle;

    public UILabel achievementName;

    public UILabel achievementDescription;

    public UISprite achievementProgressBar;

    public UILabel achievementLevel;

    public UILabel achievementProgressLabel;

    public UILabel achievementRewardAmount;

    public UISprite achievementRewardIcon;

    public UIButtonDelegate claimRewardButton;

    public CurrencyParticles coinParticles;

    public CurrencyParticles eagleParticles;

    public AlphaIntro alphaIntro;

    /// <summary>
    /// Set by Show and read by SetAchievement, so SetAchievement relies on Show having run first.
    /// </summary>
    private bool hasMultipleLevels;

    private bool claimButtonPressed;

    void OnEnable()
    {
        // The alphaIntro object stays inactive on each enable until Show runs after loading.
        alphaIntro.gameObject.SetActive(false);
    }

    public void Show()
    {
        // Only three or more keys count as multi-level; a list of exactly two is treated as single
        // and shows only its first key.
        hasMultipleLevels = achievementLevels.Count > 2;

        alphaIntro.gameObject.SetActive(true);

        if (hasMultipleLevels)
        {
            // Falls back to the last key when every reward is claimed. Example: with keys A, B, C
            // where only A is claimed, B is shown; with all three claimed, C is shown.
            var achievementToShow = achievementLevels.Last();

            for (int i = 0; i < achievementLevels.Count; i++)
            {
                if (!AchievementManager.HasClaimedAchievementReward(achievementLevels[i]))
                {
                    achievementToShow = achievementLevels[i];
                    break;
                }
            }

            SetAchievement(achievementToShow);
        }
        else
        {
            SetAchievement(achievementLevels.First());
        }
    }

    private void SetAchievement(AchievementManager.AchievementKeys achievementKey)
    {
        var achievementData = AchievementManager.GetAchievementData(achievementKey);

        var achievementDescriptionData = AchievementManager.GetAchievementDescription(achievementKey);

        var achievement = AchievementManager.GetAchievement(achievementKey);

        if (achievementData != null && achievementDescriptionData != null && achievement != null)
        {
            achievementName.text = achievementDescriptionData.title;

            // Hidden by default; only a completed achievement with an unclaimed reward turns it
            // back on below.
            claimRewardButton.gameObject.SetActive(false);

            achievementRewardAmount.text = achievement.reward.amountLabel;

            achievementRewardIcon.spriteName = achievement.reward.iconName;

            // Free aspect lets MakePixelPerfect apply the sprite's native size. Switching to
            // height-based aspect and setting height 28 then scales the width to keep that ratio.
            achievementRewardIcon.keepAspectRatio = UIWidget.AspectRatioSource.Free;

            achievementRewardIcon.MakePixelPerfect();

            achievementRewardIcon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;

            achievementRewardIcon.height = 28;

            // Converts the 0 to 100 percentage into whole steps, truncating. Example: 45 percent
            // of 10 steps gives 4.5, shown as "4 / 10".
            achievementProgressLabel.text = ((int)(achievementData.percentCompleted / 100d * achievement.stepsRequired)) + " / " + achievement.stepsRequired;

            // Maps 0 to 100 onto the 0 to 1 fill range.
            achievementProgressBar.fillAmount = (float)achievementData.percentCompleted / 100f;

            if (achievementData.completed)
            {
                achievementDescription.text = achievementDescriptionData.achievedDescription;

                if (!AchievementManager.HasClaimedAchievementReward(achievementKey))
                {
                    claimRewardButton.gameObject.SetActive(true);

                    // Assigned with =, replacing any handler left by an earlier Show on this view.
                    claimRewardButton.onClickHandler = () =>
                    {
                        AchievementManager.ClaimAchievementReward(achievementKey);

                        Evt.Dispatch(NotificationMarkersController.GetNotificationDeavtivationEventName(NotificationType.ProfileMenuButton));

                        // Re-running Show after 0.2 seconds moves the view on to the next
                        // unclaimed level and re-evaluates the claim button.
                        UnityHelpers.Delayed.Call(0.2f, () => Show(), gameObject);

                        // Only the reward type that matches spawns particles; other reward types
                        // spawn none.
                        var eaglesReward = achievement.reward as EaglesAchievementTaskReward;

                        if (eaglesReward != null)
                        {
                            CurrencyParticles.SpawnCurrencyParticles(eagleParticles.gameObject, eaglesReward.EaglesAmount, claimRewardButton.transform);
                        }

                        var coinsReward = achievement.reward as CoinAchievementTaskReward;

                        if (coinsReward != null)
                        {
                            // Integer division: 250 coins spawns 25 particles, while fewer than 10
                            // coins spawns none.
                            CurrencyParticles.SpawnCurrencyParticles(coinParticles.gameObject,
                                                                     coinsReward.CoinsAmount / 10, claimRewardButton.transform); //divide by 10 to fit with raiders and heroes
                            
                        }

                    };
                }
            }
            else
            {
                achievementDescription.text = achievementDescriptionData.unachievedDescription;
            }

            if (hasMultipleLevels)
            {
                var bronzeAchievement = AchievementManager.GetAchievementData(achievementLevels[bronzeMedalIndex]);

                var silverAchievement = AchievementManager.GetAchievementData(achievementLevels[silverMedalIndex]);

                var goldAchievement = AchievementManager.GetAchievementData(achievementLevels[goldMedalIndex]);

                singleMedalPanel.SetActive(false);

                multipleMedalPanel.SetActive(true);

                hiddenPanel.SetActive(false);

                // Medals reflect each level's own completed flag. If data for any of the three
                // levels is missing, all medals are hidden.
                if (bronzeAchievement != null && silverAchievement != null && goldAchievement != null)
                {
                    bronzeMedal.SetActive(bronzeAchievement.completed);

                    silverMedal.SetActive(silverAchievement.completed);

                    goldMedal.SetActive(goldAchievement.completed);
                }
                else
                {
                    bronzeMedal.SetActive(false);

                    silverMedal.SetActive(false);

                    goldMedal.SetActive(false);
                }

                achievementLevel.text = Localization.Get("level");

                // Level shown: 3 once gold is complete, 2 once silver is, else 1. Missing medal
                // data counts as not complete.
                achievementLevel.text += (goldAchievement == null || !goldAchievement.completed) ? ((silverAchievement == null || !silverAchievement.completed) ? " 1" : " 2") : " 3";
            }
            else
            {
                singleMedalPanel.SetActive(true);

                multipleMedalPanel.SetActive(false);

                hiddenPanel.SetActive(false);

                // In single mode the gold medal stands for the one achievement being completed.
                goldMedalSingle.gameObject.SetActive(achievementData.completed);

                achievementLevel.text = Localization.Get("level") + " 1";
            }
        }
        else
        {
            // Placeholder for keys whose data, description or achievement lookup came back null.
            singleMedalPanel.SetActive(false);

            multipleMedalPanel.SetActive(false);

            hiddenPanel.SetActive(true);

            achievementName.text = Localization.Get("secretAchievement");

            achievementDescription.text = Localization.Get("secretAchievementDsc");

            achievementProgressBar.fillAmount = 0f;

            achievementLevel.text = Localization.Get("level") + " 1";

            achievementProgressLabel.text = "?/?";

            achievementRewardAmount.text = "?";

            achievementRewardIcon.gameObject.SetActive(false);

            claimRewardButton.gameObject.SetActive(false);
        }
    }

}

public class AchievementsTab : MonoBehaviour
{
    public GameObject LoadingCircle;

    [SerializeField]
    private GameObject SignInWidget;

    private AchievementView[] views;

    void Awake()
    {
        // Collected once, before this object deactivates itself; views inactive at this point are
        // not included by GetComponentsInChildren.
        views = GetComponentsInChildren<AchievementView>();

        // Stays hidden until something enables it, and OnEnable then starts loading.
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        SignInWidget.SetActive(false);

        LoadingCircle.SetActive(false);

        // Unity stops coroutines when the object is deactivated, so each reopening restarts the
        // wait and the downloads.
        StartCoroutine(LoadAchievements());
    }

    private IEnumerator LoadAchievements()
    {
        // Waits with no timeout for as long as the local user is not authenticated.
        yield return new WaitUntil(() => Social.localUser.authenticated);

        AchievementManager.DownloadAchievementsData();

        AchievementManager.DownloadAchievementsDescriptions();

        // Resumes only after both download flags are false.
        yield return new WaitWhile(() => AchievementManager.IsDownloadingAchievementsData || AchievementManager.IsDownloadingAchievementsDescriptions);

        LoadingCircle.SetActive(false);

        if (SignInWidget != null)
        {
            SignInWidget.SetActive(false);
        }

        // Every collected view is refreshed after each completed load.
        for (int i = 0; i < views.Length; i++)
        {
            views[i].Show();
        }
    }

    private void OnSignIn(bool success)
    {
        LoadingCircle.SetActive(false);

        SignInWidget.SetActive(false);
    }

}
