/*
 * Holds the fixed ladder of PvP ranks and answers questions about it using the player's stored PvP
 * score and the stored list of claimed rank IDs. The component is reached through a lazily created
 * singleton that survives scene loads. Its Awake builds the ranks in ascending requirement order,
 * with each ID equal to its list index, and then re-unlocks rank achievements. The score lookups
 * map a score to the last rank whose requirement it meets, so they depend on the ordering built in
 * GenerateRanks. Claim state comes from splitting UserPreferences.PvPRewardsTaken on semicolons
 * and parsing each non-empty entry as a rank ID, and the achievement checks compare the current
 * rank's ID with the first rank of each tier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gun.PvP
{
	/// <summary>
	/// Owns the rank table and derives everything else on demand from UserPreferences. Nothing
	/// about the player's progress is cached here, so each call reflects the stored score and claim
	/// string at that moment.
	/// </summary>
	public class PvPRankManager : MonoBehaviour
	{
		/// <summary>
		/// The three-argument Color constructor takes RGB components in the 0 to 1 range and sets
		/// alpha to 1. These values are assigned to each rank's color in GenerateRanks.
		/// </summary>
		public readonly static Color BRONZE = new Color( 0.90f, 0.47f, 0.06f );
		public readonly static Color SILVER = new Color( 0.73f, 0.73f, 0.73f );
        public readonly static Color GOLD = new Color( 1, 1, 0 );
        public readonly static Color PLATINUM = new Color( 1, 1, 1 );
        public readonly static Color DIAMOND = new Color( 0, 1, 1 );
        public readonly static Color LEGEND = new Color( 1, 0, 0 );

		/// <summary>
		/// Assigned only inside the Instance getter, which is where the component is created.
		/// </summary>
		private static PvPRankManager _instance;
        /// <summary>
        /// Together with the update frequency below, a full transition takes 2 / 0.01 = 200
        /// increments.
        /// </summary>
        private const float PROGRESSBAR_ACTUALIZE_TIME = 2f;               // Time in which the progress bar goes from the previous score to the current
        private const float PROGRESSBAR_ACTUALIZE_FREQ = .01f;              // Time between any actualization (incrementing the progress)

        /// <summary>
        /// Starts empty and is filled by GenerateRanks during Awake. Because the list is built in
        /// order, a rank's position in it always equals its ID.
        /// </summary>
        [SerializeField]
		List<PvPRank> ranks = new List<PvPRank>();

		/// <summary>
		/// Returns the single instance, creating it if needed and keeping it between scenes.
		/// </summary>
		public static PvPRankManager Instance
		{
			get
			{
				// Unity's overloaded equality treats a destroyed component as null, so a destroyed
				// manager is replaced by a fresh one here.
				if( _instance == null )
				{
					var gao = new GameObject( "PvPRankManager" );
					// AddComponent on an active GameObject runs Awake before it returns, so the
					// ranks are already generated when the getter hands back the instance.
					_instance = gao.AddComponent<PvPRankManager>();
					// Keeps the host object alive across scene loads, so the rank table is built
					// once per instance rather than per scene.
					DontDestroyOnLoad( gao );
				}
				return _instance;
			}
		}

		#region MonoBehaviour Overrides

		/// <summary>
		/// Order matters here: RestoreAchievements reads the current rank, which indexes into the
		/// list that GenerateRanks fills.
		/// </summary>
		void Awake()
		{
            // GenerateRanks appends to the list rather than replacing it, so it relies on the list
            // being empty at this point, as it is when the getter adds the component.
            GenerateRanks();
			RestoreAchievements();
		}

		#endregion

		/// <summary>
		/// Get the rank number for the given points, or 0 if it has no points.
		/// </summary>
		public int GetRankNumForPoints(int rankPoints)
		{
			// We allow negative values.
			if (rankPoints < 0)
				rankPoints = 0;

			// Find the last index with less or equal points than the current rank points
			int rankIndex = ranks.FindLastIndex(arg => arg.req <= rankPoints);

			// If it couldn't find a valid rank, then it is 0
			if (rankIndex == -1)
				rankIndex = 0;

			// The result always lies between 0 and Count-1. For example, 1600 points matches GOLD
			// V (req 1500) at index 10, and -40 is clamped to 0 and matches Bronze V at index 0.
			// Because the first rank requires 0, the -1 fallback is reached only when the list is
			// empty.
			return rankIndex;
		}

		/// <summary>
		/// Get the current rank number of the player, or 0 if it has no points.
		/// </summary>
		public int GetCurrentRankNum()
		{
			// The stored score goes through the same clamping and search as any other score.
			return GetRankNumForPoints( UserPreferences.PvPScore );
		}

		/// <summary>
		/// Get the current rank of the player based on UserPreferences information.
		/// It returns always a no null value, as it enters in the first rank also if you have no team.
		/// If this method throws an error, then there is a bug.
		/// </summary>
		public PvPRank GetCurrentRankData()
		{
			// This index is valid whenever the rank list is non-empty, which holds after Awake has
			// run.
			return ranks[ GetCurrentRankNum() ];
		}

		/// <summary>
		/// Get the next rank of the player, based on UserPreferences information. May be null, if the player
		/// is already at the top ranked.
		/// </summary>
		/// <returns>The next rank data.</returns>
		public PvPRank GetNextRankData()
		{
			int currentrank = GetCurrentRankNum();
			// With 31 ranks, a player at LEGEND I (index 29) gets GODLIKE V (index 30). At index
			// 30 the check 31 >= 31 holds, so the method returns null.
			return ( currentrank + 1 >= ranks.Count ) ? null : ranks[ currentrank + 1 ];
		}

		/// <summary>
		/// Get rank data described in the rank number provided, or null if it doesn't exist. -1 is not checked.
		/// </summary>
		public PvPRank GetRankFromNumber( int rankNumber )
		{
			// A number of 31 or more returns null. A negative number reaches the list indexer,
			// which throws ArgumentOutOfRangeException.
			return ( rankNumber >= ranks.Count ? null : ranks[ rankNumber ] );
		}

		/// <summary>
		/// Get the list of ranks available.
		/// </summary>
		/// <returns>The ranks.</returns>
		public List<PvPRank> GetRanks()
		{
			// Returns the manager's own list, not a copy, so any change a caller makes to it
			// alters the table that all lookups use.
			return ranks;
		}

		/// <summary>
		/// Counts every rank whose requirement the current score meets and whose ID is not in the
		/// claimed list, then subtracts one and floors the result at zero.
		/// </summary>
		public int GetUnclaimedRanksCount()
		{
			int currentPoints = UserPreferences.PvPScore;
			// Worked example: with 130 points and nothing claimed, IDs 0, 1 and 2 qualify (req 0,
			// 50, 120), giving 3 - 1 = 2. If IDs 0 and 1 were claimed, one rank qualifies, and Max
			// turns 1 - 1 into 0. RankHasBeenTaken re-parses the claim string once for each rank.
			return Mathf.Max( ranks.Count( rank => currentPoints >= rank.req && !RankHasBeenTaken( rank ) ) - 1, 0 );
		}

		/// <summary>
		/// Get the rank given a certain amount of score/points, or null if it is less than the minimum.
		/// </summary>
		public PvPRank GetRankForPoints( int score )
		{
			// We allow negative values.
			if ( score < 0 )
				score = 0;

			// Find the last index with less or equal points than the current rank points
			return ranks.FindLast( arg => arg.req <= score );
		}

		/// <summary>
		/// Tells if the current rank of the user has taken their chance.
		/// </summary>
		public bool AreCurrentRankRewardsTaken()
		{
			// The claim string is a semicolon-separated list of rank IDs. A value such as "0;3;"
			// splits into "0", "3" and an empty entry, and the filter on the next line drops the
			// empty one.
			string[] res = UserPreferences.PvPRewardsTaken.Split( ';' );
			// Any non-numeric entry makes int.Parse throw, and nothing in this method catches it,
			// so the exception reaches the caller.
			var rewards = Array.ConvertAll( res.Where( arg => arg != string.Empty ).ToArray(), int.Parse );

			// Rank IDs equal list indices, so matching the current rank's ID against the parsed
			// list identifies its claim entry.
			int currentId = GetCurrentRankData().ID;
			return rewards.Any( arg => arg == currentId );
		}

		/// <summary>
		/// Tells if a given rank object has been taken.
		/// </summary>
		public bool RankHasBeenTaken( PvPRank rank )
		{
			// Parses the same semicolon-separated claim string as AreCurrentRankRewardsTaken, but
			// wraps the parsing in a try block.
			string[] res = UserPreferences.PvPRewardsTaken.Split( ';' );
			if ( res == null )
				return false;

			// The catch covers two cases: an entry that int.Parse rejects, and First finding no
			// matching ID. Both end up returning false.
			try
			{
				var rewards = Array.ConvertAll( res.Where( arg => arg != string.Empty ).ToArray(), int.Parse );

				// First throws InvalidOperationException when no element matches, so an unclaimed
				// rank leaves through the catch block rather than through the return below.
				var exists = rewards.First( arg => arg == rank.ID );
				// Rank IDs start at 0, so any ID that was found passes this check and the method
				// returns true.
				return exists > -1;
			}
			catch ( Exception )
			{
				// The current list has some errors, the minimum is that is not taken
				return false;
			}
		}

		/// <summary>
		/// Restores any achivement that could have been removed or created after the player reached the pvpranks
		/// </summary>
		public void RestoreAchievements()
		{
			// Runs from Awake, so achievements for tiers already passed are granted again on each
			// new instance, whatever happened before.
			PvPRank currentRank = GetCurrentRankData();
			// The thresholds 5, 10, 15, 20 and 25 are the IDs of Silver V, GOLD V, PLATINUM V,
			// DIAMOND V and LEGEND V. The checks are cumulative, so a player at ID 12 (GOLD III)
			// unlocks both the silver and the gold achievements.
			if (currentRank.ID >= 5)
			{
				AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.silverPvpRank, false);
            }

			// Each check is independent and not else-chained, which is why several achievements
			// can be unlocked in one call.
			if (currentRank.ID >= 10)
			{
				AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.goldPvpRank, false);
			}

			if (currentRank.ID >= 15)
			{
				AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.platinumPvpRank, false);
			}

			if (currentRank.ID >= 20)
			{
				AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.diamondPvpRank, false);
			}

			if (currentRank.ID >= 25)
			{
				AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.legendaryPvpRank, false);
			}
		}

		/// <summary>
		/// Check if the user has reached certain pvp ranks for unlocking achievements
		/// </summary>
		public void CheckAchievement()
		{
			// Uses exact equality, so each branch fires only while the current rank is the first
			// rank of its tier. Ranks reached earlier within a tier are covered by
			// RestoreAchievements when Awake runs.
			PvPRank currentRank = GetCurrentRankData();
			// ID 5 is Silver V, the first silver rank in GenerateRanks.
			if (currentRank.ID == 5)
			{
				AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.silverPvpRank, false);
			}

			if (currentRank.ID == 10)
			{
				AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.goldPvpRank, false);
			}

			if (currentRank.ID == 15)
			{
				AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.platinumPvpRank, false);
			}

			if (currentRank.ID == 20)
			{
				AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.diamondPvpRank, false);
			}

			if (currentRank.ID == 25)
			{
				AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.legendaryPvpRank, false);
			}
		}

        /// <summary>
        /// Appends 31 ranks in strictly ascending req order, with ID taken from the running count
        /// so that ID equals index. Both score lookups use last-match searches, so inserting a rank
        /// out of order would misplace players. Inserting a rank anywhere would also shift the IDs
        /// that the achievement thresholds and the stored claim list refer to.
        /// </summary>
        private void GenerateRanks()
        {
            // A requirement of 0 guarantees that any clamped score matches at least this rank. The
            // last two pointsPerPlaces entries are 0 here, while every later rank uses negative
            // values.
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "Bronze V",
                rankBadge = "01_bronze",
                req = 0,
                goldPerMatch = 500,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], 0, 0 },
                color = BRONZE,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(2000), new PvPEaglePromoReward(10), new PvPBoostChestReward(2) }
            });
            // First rank with negative values in the last two pointsPerPlaces entries. The first
            // two entries come from PvPConstants on every rank.
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "Bronze IV",
                rankBadge = "01_bronze",
                req = 50,
                goldPerMatch = 525,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -3, -5 },
                color = BRONZE,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(2500), new PvPEaglePromoReward(10), new PvPBoostChestReward(2) }
            });
            // Within the bronze, silver and gold tiers, goldPerMatch rises by 25 per rank. The
            // gold promotion reward rises by 500 per rank within the bronze tier.
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "Bronze III",
                rankBadge = "01_bronze",
                req = 120,
                goldPerMatch = 550,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -5, -10 },
                color = BRONZE,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(3000), new PvPEaglePromoReward(10), new PvPBoostChestReward(2) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "Bronze II",
                rankBadge = "01_bronze",
                req = 200,
                goldPerMatch = 575,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -5, -10 },
                color = BRONZE,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(3500), new PvPEaglePromoReward(10), new PvPBoostChestReward(2) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "Bronze I",
                rankBadge = "01_bronze",
                req = 290,
                goldPerMatch = 600,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -5, -10 },
                color = BRONZE,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(5000), new PvPEaglePromoReward(10), new PvPBoostChestReward(2) }
            });
            // ID 5: this is the silver achievement threshold. From here on, the boost chest reward
            // rises to 3 and the last two pointsPerPlaces entries become -8 and -15.
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "Silver V",
                rankBadge = "02_silver",
                req = 500,
                goldPerMatch = 650,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -8, -15 },
                color = SILVER,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(5000), new PvPEaglePromoReward(10), new PvPBoostChestReward(3) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "Silver IV",
                rankBadge = "02_silver",
                req = 700,
                goldPerMatch = 675,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -8, -15 },
                color = SILVER,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(5500), new PvPEaglePromoReward(10), new PvPBoostChestReward(3) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "Silver III",
                rankBadge = "02_silver",
                req = 900,
                goldPerMatch = 700,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -8, -15 },
                color = SILVER,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(6000), new PvPEaglePromoReward(10), new PvPBoostChestReward(3) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "Silver II",
                rankBadge = "02_silver",
                req = 1100,
                goldPerMatch = 725,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -8, -15 },
                color = SILVER,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(6500), new PvPEaglePromoReward(10), new PvPBoostChestReward(3) }
            });
            // The last silver rank, at ID 9. The next rank's requirement of 1500 is 200 above this
            // one's 1300, the same spacing used across the silver tier.
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "Silver I",
                rankBadge = "02_silver",
                req = 1300,
                goldPerMatch = 750,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -8, -15 },
                color = SILVER,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(7000), new PvPEaglePromoReward(10), new PvPBoostChestReward(3) }
            });
            // ID 10: this is the gold achievement threshold. The eagle reward becomes 15, the
            // boost chest reward becomes 5, and the last two pointsPerPlaces entries become -10
            // and -20.
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "GOLD V",
                rankBadge = "03_bronze",
                req = 1500,
                goldPerMatch = 800,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -10, -20 },
                color = GOLD,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(8000), new PvPEaglePromoReward(15), new PvPBoostChestReward(5) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "GOLD IV",
                rankBadge = "03_bronze",
                req = 1900,
                goldPerMatch = 825,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -10, -20 },
                color = GOLD,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(8500), new PvPEaglePromoReward(15), new PvPBoostChestReward(5) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "GOLD III",
                rankBadge = "03_bronze",
                req = 2300,
                goldPerMatch = 850,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -10, -20 },
                color = GOLD,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(9000), new PvPEaglePromoReward(15), new PvPBoostChestReward(5) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "GOLD II",
                rankBadge = "03_bronze",
                req = 2700,
                goldPerMatch = 875,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -10, -20 },
                color = GOLD,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(9500), new PvPEaglePromoReward(15), new PvPBoostChestReward(5) }

            });
            // The last rank at ID 14, before the requirement spacing widens from 400 to 1000 in
            // the platinum tier.
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "GOLD I",
                rankBadge = "03_bronze",
                req = 3100,
                goldPerMatch = 900,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -10, -20 },
                color = GOLD,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(10000), new PvPEaglePromoReward(15), new PvPBoostChestReward(5) }
            });
            // ID 15: this is the platinum achievement threshold. From here through LEGEND I, the
            // last two pointsPerPlaces entries stay at -13 and -25, and goldPerMatch rises by 50
            // per rank within each tier.
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "PLATINUM V",
                rankBadge = "04_platinum",
                req = 3500,
                goldPerMatch = 1000,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -13, -25 },
                color = PLATINUM,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(15000), new PvPEaglePromoReward(20), new PvPBoostChestReward(5) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "PLATINUM IV",
                rankBadge = "04_platinum",
                req = 4500,
                goldPerMatch = 1050,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -13, -25 },
                color = PLATINUM,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(16000), new PvPEaglePromoReward(20), new PvPBoostChestReward(5) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "PLATINUM III",
                rankBadge = "04_platinum",
                req = 5500,
                goldPerMatch = 1100,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -13, -25 },
                color = PLATINUM,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(17000), new PvPEaglePromoReward(20), new PvPBoostChestReward(5) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "PLATINUM II",
                rankBadge = "04_platinum",
                req = 6500,
                goldPerMatch = 1150,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -13, -25 },
                color = PLATINUM,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(18000), new PvPEaglePromoReward(20), new PvPBoostChestReward(5) }
            });
            // At ID 19, the top platinum rank, the gold promotion reward reaches 20000.
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "PLATINUM I",
                rankBadge = "04_platinum",
                req = 7500,
                goldPerMatch = 1200,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -13, -25 },
                color = PLATINUM,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(20000), new PvPEaglePromoReward(20), new PvPBoostChestReward(5) }
            });
            // ID 20: this is the diamond achievement threshold. goldPerMatch jumps from 1200 to
            // 1500, and the boost chest reward becomes 10.
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "DIAMOND V",
                rankBadge = "05_diamond",
                req = 8500,
                goldPerMatch = 1500,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -13, -25 },
                color = DIAMOND,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(25000), new PvPEaglePromoReward(30), new PvPBoostChestReward(10) }
            });
            // Diamond requirements are spaced 2500 apart, from 8500 up to 18500.
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "DIAMOND IV",
                rankBadge = "05_diamond",
                req = 11000,
                goldPerMatch = 1550,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -13, -25 },
                color = DIAMOND,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(27500), new PvPEaglePromoReward(30), new PvPBoostChestReward(10) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "DIAMOND III",
                rankBadge = "05_diamond",
                req = 13500,
                goldPerMatch = 1600,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -13, -25 },
                color = DIAMOND,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(30000), new PvPEaglePromoReward(30), new PvPBoostChestReward(10) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "DIAMOND II",
                rankBadge = "05_diamond",
                req = 16000,
                goldPerMatch = 1650,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -13, -25 },
                color = DIAMOND,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(32500), new PvPEaglePromoReward(30), new PvPBoostChestReward(10) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "DIAMOND I",
                rankBadge = "05_diamond",
                req = 18500,
                goldPerMatch = 1700,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -13, -25 },
                color = DIAMOND,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(35000), new PvPEaglePromoReward(30), new PvPBoostChestReward(10) }
            });
            // ID 25: this is the legendary achievement threshold. The eagle reward becomes 50 and
            // goldPerMatch starts at 2000.
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "LEGEND V",
                rankBadge = "06_legendary",
                req = 21000,
                goldPerMatch = 2000,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -13, -25 },
                color = PLATINUM,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(50000), new PvPEaglePromoReward(50), new PvPBoostChestReward(10) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "LEGEND IV",
                rankBadge = "06_legendary",
                req = 25000,
                goldPerMatch = 2050,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -13, -25 },
                color = PLATINUM,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(55000), new PvPEaglePromoReward(50), new PvPBoostChestReward(10) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "LEGEND III",
                rankBadge = "06_legendary",
                req = 29000,
                goldPerMatch = 2100,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -13, -25 },
                color = PLATINUM,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(60000), new PvPEaglePromoReward(50), new PvPBoostChestReward(10) }
            });
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "LEGEND II",
                rankBadge = "06_legendary",
                req = 33000,
                goldPerMatch = 2150,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -13, -25 },
                color = PLATINUM,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(65000), new PvPEaglePromoReward(50), new PvPBoostChestReward(10) }
            });
            // The gap to this rank is 7000 points (33000 to 40000), compared with 4000 between the
            // earlier legend ranks.
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "LEGEND I",
                rankBadge = "06_legendary",
                req = 40000,
                goldPerMatch = 2200,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -13, -25 },
                color = PLATINUM,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(70000), new PvPEaglePromoReward(50), new PvPBoostChestReward(10) }
            });
            // The final entry at ID 30. Its requirement of 999999 sits far above LEGEND I's 40000,
            // so GetNextRankData returns this rank for a player at ID 29 and null for a player
            // here. It leaves rankBadge unset, pays 0 gold per match, and uses -25 and -50 for the
            // last two pointsPerPlaces entries.
            ranks.Add(new PvPRank()
            {
                ID = ranks.Count,
                name = "GODLIKE V",
                req = 999999,
                goldPerMatch = 0,
                eaglePerMatch = 0,
                pointsPerPlaces = new int[] { PvPConstants.Ranks.POINTS_PER_PLACE[0], PvPConstants.Ranks.POINTS_PER_PLACE[1], -25, -50 },
                color = PLATINUM,
                promotionRewards = new List<PvPPromotionReward>() { new PvPGoldPromoReward(1), new PvPEaglePromoReward(1), new PvPBoostChestReward(1) }
            });
        }
    }
}
