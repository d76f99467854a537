/*
 * Shows one reward amount and icon. An amount of 0 blanks the label and makes the icon fully
 * transparent, leaving its sprite unchanged.
 */
using UnityEngine;

public class PvPPromotionRewardGO : MonoBehaviour
{
	[SerializeField] private UILabel amount;
	[SerializeField] private UISprite ico;

	public void SetReward(int amount = 0, string rewardIco = "")
	{
		if (amount == 0)
		{
			this.amount.text = string.Empty;
			ico.color = new Color(0f, 0f, 0f, 0f);
			return;
		}
		this.amount.text = amount.ToString();
		ico.color = Color.white;
		ico.spriteName = rewardIco;
	}
}
