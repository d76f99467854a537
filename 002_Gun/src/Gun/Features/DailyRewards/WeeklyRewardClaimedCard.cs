/*
 * Card for an already claimed day: it shows only the inherited day label.
 */
using UnityEngine;
using Galnovia;
using UnityHelpers;

namespace Gun.Features.DailyRewards
{
	public class WeeklyRewardClaimedCard : WeeklyRewardCard
	{
		public override void DecodeReward(VirtualGoodsPack reward)
		{
			//dont do anything
		}
	}
}
