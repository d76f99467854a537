/*
 * Builds a statistics screen by filling three templates placed in the scene and cloning them into
 * rows: detailed views run in a horizontal line, and simple views stack downward in a left and a
 * right column. Awake reads each figure from player preferences, the score and equipment managers
 * and the mission sets, and keeps a reference to every clone. OnEnable then pushes fresh values
 * into a subset of those views. The creation helpers share per-column counters, so the order of
 * calls in Awake fixes each row's slot.
 */
using System.Linq;
using UnityEngine;

public class PlayerStatsView : MonoBehaviour
{
    [SerializeField]
    private DetailedStatView detailedStatView;
    [SerializeField]
    private StatView simpleStatViewLeft;
    [SerializeField]
    private StatView simpleStatViewRight;
    [SerializeField] private Texture completionIcon;
    [SerializeField] private Texture accuracyIcon;
    [SerializeField] private Texture killsIcon;
    [SerializeField] private Texture weaponsIcon;

    private DetailedStatView accuracy;
    private DetailedStatView headshotsByKills;
    private DetailedStatView weaponsBought;
    private StatView hostagesRescued;
    private StatView primaryFinished;
    private StatView specFinished;
    private StatView sniperFinished;
    private StatView bossFinished;
    private StatView survivalsPlayed;
    private StatView weaponTrialPlayed;
    private StatView eaglesGathered;
    private StatView energyUsed;
    private StatView starsGathered;
    private StatView grenadesUsed;
    private StatView adrenalinesUsed;
    private StatView medkitsUsed;
    private StatView boxesOpened;

    /// <summary>
    /// Offsets in local units, measured from each template: simple rows step 37 down and detailed
    /// views step 290 right.
    /// </summary>
    private float spaceBetweenStatViews = 37;
    private float spaceBetweenDetailedViews = 290;
    /// <summary>
    /// Slot counters start at 1 because slot 0 is the template itself. Each Create call uses the
    /// current value and then increments it, and nothing resets them.
    /// </summary>
    private int leftIndex = 1;
    private int rightIndex = 1;
    private int detailedIndex = 1;

    private void Awake()
    {
        // The template itself becomes the game completion view, with 1f as its second figure. The
        // three detailed clones that follow are placed 290, 580 and 870 units to its right.
        detailedStatView.InitializeDetailedView(Localization.Get("statGameCompletion"), ScoreManager.Instance.GetGameCompletion(), 
                                                1f, completionIcon);
        accuracy = CreateDetailedStatView();
        // Accuracy is built from two lifetime counters, hits and misses, through the two-value
        // initialiser.
        accuracy.InitializeDetailedViewWithTwoValues(Localization.Get("statisticsAccuracy"), 
                                                     UserPreferences.LifetimeHits, 
                                                     UserPreferences.LifetimeMisses, accuracyIcon);
        headshotsByKills = CreateDetailedStatView();
        headshotsByKills.InitializeDetailedView(Localization.Get("statHeadshotsByKills"), 
                                                UserPreferences.LifetimeHeadshots, 
                                                UserPreferences.LifetimeKills, killsIcon, false);
        weaponsBought = CreateDetailedStatView();
        weaponsBought.InitializeDetailedView(Localization.Get("statWeaponsOwned"), EquipmentManager.Instance.GetBoughtWeapons().Count, 
                                             EquipmentManager.Instance.GetAllAvailableWeapons().Count, weaponsIcon, false);
        // The left template shows soft currency. The seven left clones after it take slots 1 to 7,
        // so boxes opened ends 7 × 37 = 259 units below the template, and swapping two
        // create/initialise pairs swaps those rows on screen.
        simpleStatViewLeft.InitializeStatView(Localization.Get("statCoinsGathered")+": " , UserPreferences.LifetimeSoftCurrency);
        eaglesGathered = CreateSimpleStatViewLeft();
        eaglesGathered.InitializeStatView(Localization.Get("statEaglesGathered") + ": ", UserPreferences.LifetimeHardCurrency);
        energyUsed = CreateSimpleStatViewLeft();
        energyUsed.InitializeStatView(Localization.Get("statEnergyUsed")+": ", UserPreferences.LifetimeEnergyUsed);
        starsGathered = CreateSimpleStatViewLeft();
        starsGathered.InitializeStatView(Localization.Get("statStarsGathered") + ": ", UserPreferences.LifetimeStarsGathered);
        grenadesUsed = CreateSimpleStatViewLeft();
        grenadesUsed.InitializeStatView(Localization.Get("statGrenadesUsed")+": ", UserPreferences.LifeTimeGrenade);
        adrenalinesUsed = CreateSimpleStatViewLeft();
        adrenalinesUsed.InitializeStatView(Localization.Get("statadrenalinesused")+": ", UserPreferences.LifeTimeAdrenaline);
        medkitsUsed = CreateSimpleStatViewLeft();
        medkitsUsed.InitializeStatView(Localization.Get("statMedkitsUsed")+": ", UserPreferences.LifeTimeMedkits);
        boxesOpened = CreateSimpleStatViewLeft();
        boxesOpened.InitializeStatView(Localization.Get("statBoxesOpened")+": ", UserPreferences.LifeTimeBoxesOpened);
        // Mission totals are summed over every mission set of the persistent assets singleton, and
        // with no sets Sum gives 0. The right template shows all finished missions, and its seven
        // clones hold the per-kind counts, survivals, weapon trials and hostages.
        simpleStatViewRight.InitializeStatView(Localization.Get("statMissionsCompleted")+": ", 
                                               UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets.Sum(x => x.GetFinishedMissionsCount()));
        primaryFinished = CreateSimpleStatViewRight();
        primaryFinished.InitializeStatView(Localization.Get("statPrimaryCompleted")+": ",
                                           UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets.Sum(x => x.GetFinishedPrimaryCount()));
        specFinished = CreateSimpleStatViewRight();
        specFinished.InitializeStatView(Localization.Get("statSpecCompleted")+": ",
                                        UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets.Sum(x => x.GetFinishedSpecCount()));
        sniperFinished = CreateSimpleStatViewRight();
        sniperFinished.InitializeStatView(Localization.Get("statSniperCompleted")+": ",
                                          UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets.Sum(x => x.GetFinishedSniperCount()));
        bossFinished = CreateSimpleStatViewRight();
        bossFinished.InitializeStatView(Localization.Get("statBossCompleted")+": ",
                                        UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets.Sum(x => x.GetFinishedBossCount()));
        survivalsPlayed = CreateSimpleStatViewRight();
        survivalsPlayed.InitializeStatView(Localization.Get("statSurvivalsPlayed")+": ",
                                           UserPreferences.LifeTimeSurvivals);
        weaponTrialPlayed = CreateSimpleStatViewRight();
        weaponTrialPlayed.InitializeStatView(Localization.Get("statWeaponTrialsPlayed")+": ",
                                             UserPreferences.LifeTimeWeaponTrials);
        hostagesRescued = CreateSimpleStatViewRight();
        hostagesRescued.InitializeStatView(Localization.Get("statHostagesRescued")+": ",
                                           UserPreferences.LifetimeHostagesRescued);
    }

    /// <summary>
    /// Unity runs Awake before the first OnEnable, so the clones used here already exist. Each
    /// activation refreshes completion, weapons owned, total missions, coins, eagles and energy,
    /// while the remaining views keep the values given in Awake.
    /// </summary>
    private void OnEnable()
    {
        detailedStatView.UpdateStatView(ScoreManager.Instance.GetGameCompletion(), 1f);
        weaponsBought.UpdateStatView(EquipmentManager.Instance.GetBoughtWeapons().Count, EquipmentManager.Instance.GetAllAvailableWeapons().Count);
        simpleStatViewRight.UpdateView(UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets.Sum(x => x.GetFinishedMissionsCount()));
        simpleStatViewLeft.UpdateView(UserPreferences.LifetimeSoftCurrency);
        eaglesGathered.UpdateView(UserPreferences.LifetimeHardCurrency);
        energyUsed.UpdateView(UserPreferences.LifetimeEnergyUsed);
    }

    /// <summary>
    /// Clones the detailed template under the same parent at the next slot to its right, resets the
    /// clone's scale and returns its DetailedStatView component.
    /// </summary>
    private DetailedStatView CreateDetailedStatView()
    {
        // The position is taken before the counter advances: with detailedIndex at 2, the clone
        // lands 580 units right of the template.
        Vector3 position = detailedStatView.transform.localPosition + Vector3.right * spaceBetweenDetailedViews * detailedIndex;
        detailedIndex++;
        GameObject detailedObject = (GameObject)Instantiate(detailedStatView.gameObject);
        detailedObject.transform.parent = detailedStatView.transform.parent;
        detailedObject.transform.localPosition = position;
        // Assigning parent keeps the world transform, so the local position and scale are set only
        // after reparenting.
        detailedObject.transform.localScale = Vector3.one;
        return detailedObject.GetComponent<DetailedStatView>();
    }

    /// <summary>
    /// Clones the left template one slot further down the left column and returns its StatView.
    /// </summary>
    private StatView CreateSimpleStatViewLeft()
    {
        Vector3 position = simpleStatViewLeft.transform.localPosition + Vector3.down * spaceBetweenStatViews * leftIndex;
        leftIndex++;
        GameObject simpleObject = (GameObject) Instantiate(simpleStatViewLeft.gameObject);
        simpleObject.transform.parent = simpleStatViewRight.transform.parent;
        simpleObject.transform.localPosition = position;
        simpleObject.transform.localScale = Vector3.one;
        return simpleObject.GetComponent<StatView>();
    }
    
    /// <summary>
    /// Works like the left helper but for the right column, with its own counter, so left and right
    /// rows advance independently.
    /// </summary>
    private StatView CreateSimpleStatViewRight()
    {
        Vector3 position = simpleStatViewRight.transform.localPosition + Vector3.down * spaceBetweenStatViews * rightIndex;
        rightIndex++;
        GameObject simpleObject = (GameObject) Instantiate(simpleStatViewRight.gameObject);
        simpleObject.transform.parent = simpleStatViewRight.transform.parent;
        simpleObject.transform.localPosition = position;
        simpleObject.transform.localScale = Vector3.one;
        return simpleObject.GetComponent<StatView>();
    }
}
