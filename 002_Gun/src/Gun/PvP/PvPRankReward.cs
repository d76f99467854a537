/*
 * Shows one promotion reward in a slot: the icon sprite and aspect ratio, plus the amount only
 * when it is above one.
 */
namespace Gun.PvP {
	using UnityEngine;

	public class PvPRankReward : MonoBehaviour {
		[SerializeField]
		private UISprite ico;
		[SerializeField]
		private UILabel amount;

		public void SetData(PvPPromotionReward reward) {
			// Re-activates the slot in case HideSlot turned it off.
			gameObject.SetActive(true);
			ico.spriteName = reward.iconName;
			ico.aspectRatio = reward.iconAspectRatio;
			ico.width = 60;
			ico.MarkAsChanged();
			amount.text = reward.amount <= 1 ? string.Empty : reward.amount.ToString();
		}

		internal void HideSlot() {
			gameObject.SetActive(false);
		}
	}
}
