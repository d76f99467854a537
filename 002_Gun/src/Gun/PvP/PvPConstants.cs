/*
 * Tuning values for PvP, grouped by area: AI bots, rank points, boost timing and rewards, and
 * general match rules. Members are consts or static readonly arrays; an array is a readonly
 * reference, so its elements can still be changed at runtime.
 */
using UnityEngine;

namespace Gun.PvP
{
    public static class PvPConstants
    {
        public struct AI
        {
            public const float ACCURACY = 0.8f;
			public const float DAMAGE = 2f;
            public const int MIN_AIMING_TIME = 4;
			public const int MAX_AIMING_TIME = 6;
            public const int MIN_LOCKING_TIME = 5;
            public const int MAX_LOCKING_TIME = 5;
            public const int MIN_CROUCHING_TIME = 1;
            public const int MAX_CROUCHING_TIME = 5;
			public const int TIME_BETWEEN_SHOTS_REQUIRED_TO_CROUCH = 2;
			public const float PERCENT_ONE_SHOT_DAMAGE_NEEDED_TO_CROUCH = 0.4f;
            public const float MIN_REACTION_TIME = 1f;
            public const float MAX_REACTION_TIME = 2f;
            public const float SHOOTED_TO_ENEMY_TIME_MODIFICATION = 0.7f;
            public const int SWITCH_TARGET_TIME = 2;

            public const float HEADSHOT_CHANCE = 0.2f;
            public const float HEADSHOT_MULTIPLIER = 2.5f;

			/// <summary>
			/// There are three suffixes, so any code that indexes this array needs an index from 0
			/// to 2.
			/// </summary>
			public static readonly string[] AI_SUFFIXES = new string[] {" [Rookie]", " [Regular]", " [Veteran]"};
			public const float START_HP = 10;
			
			public const float PANIC_THRESHOLD = 0.5f;
            /// <summary>
            /// Weapon categories that bots may be given in the primary slot; the secondary list
            /// allows only sniper rifles.
            /// </summary>
            public static readonly GearItem.GearItemCategory[] BOTS_ALLOWED_PRIMARY_WEAPONS = 
                    new GearItem.GearItemCategory[] {GearItem.GearItemCategory.ASSAULT_RIFLE,GearItem.GearItemCategory.SMG,GearItem.GearItemCategory.HEAVY_RIFLE};
            public static readonly GearItem.GearItemCategory[] BOTS_ALLOWED_SECONDARY_WEAPONS =
                    new GearItem.GearItemCategory[] {GearItem.GearItemCategory.SNIPER_RIFLE};
			
        }

        public struct Ranks
        {
            public const int STARTING_RANK_POINTS = 0;
            public const float PROGRESSBAR_TIME_ACTUALIZATION = 1;

            public const int POINTS_TO_REDISTRIBUTE = 10;

            public const int NUM_MAJOR_RANKS = 6;

            /// <summary>
            /// Points by finishing place, first to fourth: 25, 15, 10, 0.
            /// </summary>
            public static readonly int[] POINTS_PER_PLACE = new int[] { 25, 15, 10, 0 };
        }

        public struct Boosts
        {
            /// <summary>
            /// Seconds a spawned boost stays before its timeout destroys it; PvPBoostManager also
            /// passes this value to SetLifetime.
            /// </summary>
            public const int DEFAULT_LIFE_TIME = 10;
            /// <summary>
            /// PvPBoostManager waits a random 15 to 20 seconds between spawns.
            /// </summary>
            public const int RANDOM_MIN_TIME_TO_SHOW_BOOST = 15;
            public const int RANDOM_MAX_TIME_TO_SHOW_BOOST = 20;

            /// <summary>
            /// This is the same amount PvPBoostSoftCurrency adds; HARD_CURRENCY_AMOUNT matches the
            /// single unit PvPBoostHardCurrency adds.
            /// </summary>
            public const int SOFT_CURRENCY_AMOUNT = 500;
            public const int HARD_CURRENCY_AMOUNT = 1;

            /// <summary>
            /// Seconds of immortality the immortality boost dispatches; the medkit grants
            /// MEDKIT_IMMORTALITY_DURATION (3) instead.
            /// </summary>
            public const int DURATION = 10;
			
			public const int MEDKIT_IMMORTALITY_DURATION = 3;
        }

        public struct General
        {
            public const int STARTING_RANK_SCORE = 0;
            public const float HEADSHOT_MULTIPLIER = 2.5f;
            public const int HEADSHOT_SCORE = 1;
            public const int NORMAL_KILL_SCORE = 5;
            public const int REVENGE_SCORE = 5;
            public const float RESPAWN_TIME = 11f;
            public const float START_HP = 10f;
			public const int IMMORTAL_TIME = 3;

			public const int ROUND_TIME = 180;
			public const int WARRING_TIME = 15;
			public const int RESULT_POPUP_TIME_VISIBLE = 10;
			public const int REWARD_POPUP_TIME_SHOWING = 10;
            public const int ENERGY_COST = 1;
			
        }

		
    }
}
