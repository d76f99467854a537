/*
 * Shows a localized hint in textField on Start and on each ChangeHint call, cycling through a
 * shuffled order of the regular or the tutorial hint keys, picked by whether the tutorial is
 * passed. The order lives in a static list, so it carries over into later Advisor instances.
 * LoadTexture is a coroutine that picks a loading-screen texture name, dispatches it as
 * ENABLE_LOADING_SCREEN_EVENT, then loads it from the current set's asset bundle into background.
 * Awake publishes the component as Instance and OnDestroy clears it.
 */
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using UnityEngine;
using UnityHelpers;
using Random = UnityEngine.Random;

/// <summary>
/// Class responsible for texts with recommendation in loading and main screens
/// and appearing gradient-color background for text
/// </summary>
public class Advisor : MonoBehaviour
{ 
	public const string ENABLE_LOADING_SCREEN_EVENT = "Advisor.EnableLoadingScreen";
	private static List<int> hintsToShowIndices;
	private static List<int> advisorsToShowIndices;
	public string firstMissionHint;
	public string[] hintsList;
	public string[] tutorialHintsList;
	public UILabel textField;
	public UITexture background; // Background for text
	public UILabelExt customText;
	/// <summary>
	/// Name of the texture last put on background; LoadTexture skips the bundle load when the
	/// chosen name matches it.
	/// </summary>
	private string loadedTexture = string.Empty;

	public static Advisor Instance;

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	public void ChangeHint()
	{
		DisplayHint();
	}

	private void Start()
	{
		DisplayHint();
	}

	public IEnumerator LoadTexture(bool isLoadingMenu)
	{
		string currentScreen;

		// A random texture from the set is chosen when isLoadingMenu is true or the mission names
		// no custom loader; otherwise the mission's loader is used and its localized caption is
		// shown.
		if (isLoadingMenu || string.IsNullOrEmpty(ChallengeBalance.instance.currentMission.customLoaderName))
		{
			currentScreen = ChallengeBalance.instance.currentSet.loadingScreenTextures[Random.Range(0, ChallengeBalance.instance.currentSet.loadingScreenTextures.Length)];

			customText.gameObject.SetActive(false);
		}
		else
		{
			currentScreen = ChallengeBalance.instance.currentMission.customLoaderName;
			
			customText.gameObject.SetActive(true);
			customText.text = Localization.Get(ChallengeBalance.instance.currentMission.customLoaderText);
		}

		Evt.Dispatch(ENABLE_LOADING_SCREEN_EVENT, currentScreen);

		if (ChallengeBalance.instance.currentSet != null && !ChallengeBalance.instance.currentSet.IsWorldPreview && loadedTexture != currentScreen)
		{
			ChallengeMissionSet currentSet = ChallengeBalance.instance.currentSet;

			AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(currentSet.resourcesBundleName, currentScreen, typeof(Texture2D));

			// On a missing asset the coroutine ends without updating loadedTexture, so the next
			// call tries the load again.
			if (request == null)
			{
				DDebug.Log("Asset to load not found", LogTags.defaultTag);

				yield break;
			}

			while (!request.IsDone())
			{
				yield return null;
			}

			loadedTexture = currentScreen;

			background.mainTexture = request.GetAsset<Texture2D>();
		}
	}

	private void DisplayHint()
	{
		// Both branches share hintsToShowIndices, so it is rebuilt whenever its length does not
		// match the list being shown.
		if (TutorialManager.TutorialPassed())
		{
			if (hintsToShowIndices == null || hintsToShowIndices.Count != hintsList.Length)
			{
				hintsToShowIndices = GetShuffledIndices(hintsList.Length);
			}

			// The front index is shown and then moved to the back, so every hint appears once
			// before any repeats; for order [2,0,1] hint 2 is shown and the list becomes [0,1,2].
			// The hint list must be non-empty, since index 0 is read.
			int hintIndex = hintsToShowIndices[0];

			textField.text = Localization.Get(hintsList[hintIndex]);

			hintsToShowIndices.RemoveAt(0);
			hintsToShowIndices.Insert(hintsToShowIndices.Count, hintIndex);
		}
		else
		{
			if (hintsToShowIndices == null || hintsToShowIndices.Count != tutorialHintsList.Length)
			{
				hintsToShowIndices = GetShuffledIndices(tutorialHintsList.Length);
			}

			int hintIndex = hintsToShowIndices[0];

			textField.text = Localization.Get(tutorialHintsList[hintIndex]);

			hintsToShowIndices.RemoveAt(0);
			hintsToShowIndices.Insert(hintsToShowIndices.Count, hintIndex);
		}
	}

	private List<int> GetShuffledIndices(int count)
	{
		List<int> indices = new List<int>();

		for (int i = 0; i < count; i++)
		{
			indices.Add(i);
		}

		int tmp, index;
		// Each position is swapped with a random position anywhere in the list; for count 0 the
		// empty list is returned.
		for (int i = 0; i < count; i ++)
		{
			tmp = indices[i];
			index = Random.Range(0, count);
			indices[i] = indices[index];
			indices[index] = tmp;
		}

		return indices;
	}
}
