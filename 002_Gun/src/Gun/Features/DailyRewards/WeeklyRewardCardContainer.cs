/*
 * Shows one day of the weekly rewards strip in one of three looks. Each container holds a claimed
 * card, a claimable card and a future card. SetReward activates only the card that matches the
 * CardType and hides the other two. It lights the glow only for the claimable day, then forwards
 * the day, reward, popup and claim callback to the active card.
 */
using UnityEngine;
using System;
using UnityHelpers;
using Action = System.Action;

namespace Gun.Features.DailyRewards
{

	public class WeeklyRewardCardContainer : MonoBehaviour 
	{
		public enum CardType
		{
			CLAIMED,
			CLAIMABLE,
			FUTURE_REWARD,
		}

		[SerializeField]
		private WeeklyRewardCard completedCard;
		[SerializeField]
		private WeeklyRewardCard claimableCard;
		[SerializeField]
		private WeeklyRewardCard futureCard;
		[SerializeField]
		private GameObject glow;

		public virtual void SetReward(int day, VirtualGoodsPack reward, CardType type, WeeklyRewardsPopup popup = null, Action onRewardClaimed = null)
		{
			switch (type)
			{
			case CardType.CLAIMED:
				completedCard.gameObject.SetActive(true);
				claimableCard.gameObject.SetActive(false);
				futureCard.gameObject.SetActive(false);
				glow.SetActive(false);
				completedCard.SetReward(day, reward, popup,onRewardClaimed);
				break;
			case CardType.CLAIMABLE:
				completedCard.gameObject.SetActive(false);
				claimableCard.gameObject.SetActive(true);
				futureCard.gameObject.SetActive(false);
				glow.SetActive(true);
				claimableCard.SetReward(day, reward, popup, onRewardClaimed);
				break;
			case CardType.FUTURE_REWARD:
				completedCard.gameObject.SetActive(false);
				claimableCard.gameObject.SetActive(false);
				futureCard.gameObject.SetActive(true);
				glow.SetActive(false);
				futureCard.SetReward(day, reward, popup, onRewardClaimed);
				break;
			}	
		}

		/// <summary>
		/// Only the future card receives click handlers; the base card's SetOnClickHandler does
		/// nothing unless a subclass overrides it.
		/// </summary>
		public void SetOnClickHandler(Action handler)
		{
			futureCard.SetOnClickHandler(handler);
		}
	}
}
