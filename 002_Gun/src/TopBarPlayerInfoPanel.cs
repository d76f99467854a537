/*
 * Fills the top-bar player panel with the player's name, their current rank name, rank icon and
 * progress toward the next rank. The name is read once in Start. The rank data is recomputed every
 * time the panel is enabled, and the icon placed then is destroyed again on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopBarPlayerInfoPanel : MonoBehaviour
{
    [SerializeField]
    private Transform rankIconCurrentContainerT;

    [SerializeField]
    private Slider rankProgressBar;

    [SerializeField]
    private Text PlayerName;

    [SerializeField]
    private Text RankName;

    GameObject currentRankGameObject;

    private void Start()
    {
        // Uses the platform user name only when a local user exists and is authenticated, and
        // otherwise falls back to a fixed name.
        if(Social.localUser != null && Social.localUser.authenticated)
        {
            PlayerName.text = Social.localUser.userName;
        }
        else
        {
            PlayerName.text = "Major Gun";
        }
    }

    void OnEnable()
    {
        RanksDefinition ranks = UnityHelpers.MonoSingleton<PersistentAssets>.instance.ranks;
        float currentExperience = UserPreferences.XpCount;
        int currentIndex = ranks.GetRank((int)currentExperience);

        RankName.text = ranks.GetRankName(currentIndex);

        float currentIndexxp = ranks.GetXpForRankIndex(currentIndex);
        float nextIndexxp = ranks.GetXpForRankIndex(currentIndex + 1);

        currentRankGameObject = SetRankIcon(rankIconCurrentContainerT, ranks.GetRankIconPrefab(currentIndex, false));

        // The progress is the fraction of the current rank's XP span already earned. For example,
        // 150 XP with a rank start of 100 and a next rank at 200 gives 0.5.
        float progress = (currentExperience - currentIndexxp) / (nextIndexxp - currentIndexxp);

        rankProgressBar.value = progress;
    }

    void OnDisable()
    {
        // The icon object set in OnEnable is destroyed here, and the reference is cleared so a
        // later enable places a new one.
        currentRankGameObject.SetActive(false);
        NGUITools.Destroy(currentRankGameObject);
        currentRankGameObject = null;
    }

    GameObject SetRankIcon(Transform container, GameObject prefab)
    {
        // The object passed in is reparented and reset as given, with no copy made here. It is
        // then centred at unit scale in the container.
        prefab.transform.parent = container;
        prefab.transform.localPosition = Vector3.zero;
        prefab.transform.localScale = Vector3.one;

        return prefab;
    }
}
