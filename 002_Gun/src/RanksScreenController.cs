/*
 * Fills a rank screen from the player's XP each time it is enabled and tears the rank icon down
 * again when disabled. The rank index, its name, its icon and the XP bounds for the progress bar
 * all come from the shared ranks definition. The country flag button is wired once in Awake and
 * keeps working across enable cycles.
 */
using UnityEngine;






public class RanksScreenController : MonoBehaviour 

{



	[SerializeField]

	private Transform rankIconCurrentContainerT;

	[SerializeField]

	private UILabelExt rankLevelDescriptionText;

	[SerializeField]

	private UILabelExt rankNameCurrentText;

	[SerializeField]

	private UILabelExt nextRankXp;

	[SerializeField]

	private UIProgressBar rankProgressBar;

	[SerializeField]

	private GameObject _CountryIcon;



	/// <summary>
	/// Holds the icon placed in OnEnable so that OnDisable can destroy it; each enable creates a
	/// fresh one.
	/// </summary>
	private GameObject currentRankGameObject;



	public void Awake()

	{

		SetCountryIcon();

	}



	void OnEnable()

	{

        RanksDefinition ranks = UnityHelpers.MonoSingleton<PersistentAssets>.instance.ranks;

        float currentXp = UserPreferences.XpCount;

        int currentRank = ranks.GetRank((int)currentXp);

		// The rank index is zero-based, so rank 0 is shown as level 1.
		rankLevelDescriptionText.text = Localization.Get("ranksLevel", true) + " " + (currentRank + 1);



		float currentRankMinXP = ranks.GetXpForRankIndex(currentRank);

		float currentRankMaxXP = ranks.GetXpForRankIndex(currentRank + 1);



		rankNameCurrentText.text = ranks.GetRankName(currentRank);

		currentRankGameObject = SetRankIcon(rankIconCurrentContainerT, ranks.GetRankIconPrefab(currentRank, true));



		// This gives the fraction of the way from the current rank's XP threshold to the next
		// rank's. For example, with min 100, max 300 and 200 XP, the bar shows 0.5.
		float progressBarValue = (currentXp - currentRankMinXP) / (currentRankMaxXP - currentRankMinXP);

		rankProgressBar.value = progressBarValue;

		nextRankXp.text =  currentXp + "/" + currentRankMaxXP + " [E7B008]XP";

	}



	void OnDisable()

	{

		currentRankGameObject.SetActive(false);

		NGUITools.Destroy(currentRankGameObject);

		currentRankGameObject = null;

		// Closes the flag chooser so the screen reopens with it hidden.
		_CountryIcon.transform.GetChild(0).gameObject.SetActive(false);

	}



	/// <summary>
	/// Reparents the given object under the container and centres it. The container is then sized
	/// to 75% of the texture's pixel-perfect size. For example, a 200x100 texture gives a 150x75
	/// container.
	/// </summary>
	private GameObject SetRankIcon(Transform container, GameObject prefab)

	{

		prefab.transform.parent = container;

		prefab.transform.localPosition = Vector3.zero;



		UITexture icon = prefab.GetComponent<UITexture>();

		icon.MakePixelPerfect();

		container.GetComponent<UIWidget>().SetDimensions((int)(icon.localSize.x * 0.75f), (int)(icon.localSize.y * 0.75f)); 



		return prefab;

	}



	private void SetCountryIcon()

	{

		GameObject flagsChoice = _CountryIcon.transform.GetChild(0).gameObject;

		var flagTexture =  _CountryIcon.GetComponent<FlagTexture>();

		flagTexture.SetFlagByISOCode(UserPreferences.UserCountry);



		// Whenever a country is picked, the flag shown is updated and the chooser is closed.
		EvtBase<EvtDelegate<string>>.Register("FlagsList.COUNTRY_CHANGED", countryISOCode =>

		{

			flagTexture.SetFlagByISOCode(countryISOCode);

			flagsChoice.SetActive(false);

		});

		// Clicking the flag toggles the chooser's visibility.
		_CountryIcon.GetComponent<UIButtonDelegate>().onClickHandler = delegate

		{

			flagsChoice.SetActive(!flagsChoice.activeInHierarchy);

		};

	}



}
