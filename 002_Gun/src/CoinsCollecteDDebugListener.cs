/*
 * Each frame, writes ScoreManager's coin totals into the attached UIText as S, E and H counts,
 * where S is what is left of the player's total after enemy and hostage coins.
 */
using UnityEngine;

public class CoinsCollecteDDebugListener : MonoBehaviour
{
	private UIText text;

	private void Start()
	{
		text = GetComponent<UIText> ();
	}

	private void Update()
	{
		if (text && ScoreManager.Instance) 
		{
			int collectedByHostages = ScoreManager.Instance.CoinsCollectedHostages;
			int collectedByEnemies = ScoreManager.Instance.CoinsCollectedEnemies;
			int collectedByPlayer = ScoreManager.Instance.CoinsCollected;
			// Example: 50 collected, 10 from enemies and 5 from hostages gives S:35, and the
			// result can go negative if the parts exceed the total.
			int collectedByShare = collectedByPlayer - collectedByEnemies - collectedByHostages;
			text.text = "S:" + collectedByShare + "  E:" + collectedByEnemies + "  H:" + collectedByHostages;
		}
	}
}
