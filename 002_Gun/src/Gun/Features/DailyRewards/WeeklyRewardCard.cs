/*
 * Base for one day's card in the weekly rewards popup: SetReward writes a localized day label,
 * then hands the reward pack to the subclass's DecodeReward, which draws it.
 */
using UnityEngine;
using System;
using Galnovia;
using UnityHelpers;
using Action = System.Action;

namespace Gun.Features.DailyRewards
{
	public abstract class WeeklyRewardCard : MonoBehaviour
	{
		[SerializeField]
		private UILabel _dayName;

		public virtual void SetReward(int day, VirtualGoodsPack reward, WeeklyRewardsPopup popup = null, Action onRewardClaimed = null)
		{
			_dayName.text = Localization.Get("DAY", true) + " " + day;
			DecodeReward(reward);
		}

		public virtual void SetOnClickHandler(Action onClickHandler)
		{
			
		}

		public abstract void DecodeReward(VirtualGoodsPack reward);
	}
}
