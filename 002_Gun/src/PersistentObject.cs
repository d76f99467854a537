using System.Collections;
using UnityEngine;
using UnityHelpers;

/// <summary>
/// Provides a persistent GameObject that survives scene loads and keeps the daily challenge updated.
/// </summary>
public class PersistentObject : MonoBehaviour
{
    private WaitForSeconds _dailyChallengeUpdateFrequency = new WaitForSeconds(.5f);

    private void Awake()
    {
        // Survives scene loads, so the daily challenge coroutine keeps running across scenes.
        DontDestroyOnLoad(gameObject);

        // Caps the whole app at 30 frames per second.
        Application.targetFrameRate = 30;
    }

    public void Start()
    {
        StartCoroutine(UpdateDailyChallenge());
    }

    private IEnumerator UpdateDailyChallenge()
    {
		while(true)
		{
			DailyChallengeController.Update();
			// Reuses one WaitForSeconds object instead of allocating a new one every half second.
			yield return _dailyChallengeUpdateFrequency;
		}
    }
}
