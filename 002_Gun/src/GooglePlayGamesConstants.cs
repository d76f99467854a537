/// <summary>
/// Maps readable achievement and event names to Google Play Games identifier strings, held as
/// constants in one static class. Each value is PLAY_GAMES_ID_ followed by the field name in upper
/// case. Achievement and event entries are interleaved rather than grouped, so an entry has to be
/// found by name, not by position.
/// </summary>
public static class GooglePlayGamesConstants
{
	/// <summary>
	/// There are six enemy_unlocked achievements, and each one names a single enemy.
	/// </summary>
	public const string achievement_enemy_unlocked_commander = "PLAY_GAMES_ID_ACHIEVEMENT_ENEMY_UNLOCKED_COMMANDER";
	/// <summary>
	/// The event constants come in earned and spent pairs for gold and for eagles, alongside the
	/// mission started, completed and failed events.
	/// </summary>
	public const string event_gold_spent = "PLAY_GAMES_ID_EVENT_GOLD_SPENT";
	public const string achievement_harbour_completed = "PLAY_GAMES_ID_ACHIEVEMENT_HARBOUR_COMPLETED";
	/// <summary>
	/// Kill and headshot achievements come in 50, 100 and 500 tiers, each its own constant.
	/// </summary>
	public const string achievement_500_kills = "PLAY_GAMES_ID_ACHIEVEMENT_500_KILLS";
	public const string event_eagles_spent = "PLAY_GAMES_ID_EVENT_EAGLES_SPENT";
	public const string achievement_enemy_unlocked_johny_rocket = "PLAY_GAMES_ID_ACHIEVEMENT_ENEMY_UNLOCKED_JOHNY_ROCKET";
	public const string achievement_500_headshots = "PLAY_GAMES_ID_ACHIEVEMENT_500_HEADSHOTS";
	public const string achievement_enemy_unlocked_doctor_boom = "PLAY_GAMES_ID_ACHIEVEMENT_ENEMY_UNLOCKED_DOCTOR_BOOM";
	public const string achievement_tutorial_completed = "PLAY_GAMES_ID_ACHIEVEMENT_TUTORIAL_COMPLETED";
	public const string achievement_100_headshots = "PLAY_GAMES_ID_ACHIEVEMENT_100_HEADSHOTS";
	public const string achievement_50_headshots = "PLAY_GAMES_ID_ACHIEVEMENT_50_HEADSHOTS";
	public const string event_mission_failed = "PLAY_GAMES_ID_EVENT_MISSION_FAILED";
	public const string achievement_first_special_ops_completed = "PLAY_GAMES_ID_ACHIEVEMENT_FIRST_SPECIAL_OPS_COMPLETED";
	public const string achievement_enemy_unlocked_crazy_knight = "PLAY_GAMES_ID_ACHIEVEMENT_ENEMY_UNLOCKED_CRAZY_KNIGHT";
	public const string achievement_enemy_unlocked_iron_head = "PLAY_GAMES_ID_ACHIEVEMENT_ENEMY_UNLOCKED_IRON_HEAD";
	public const string achievement_enemy_unlocked_suicide_ted = "PLAY_GAMES_ID_ACHIEVEMENT_ENEMY_UNLOCKED_SUICIDE_TED";
	public const string event_eagles_earned = "PLAY_GAMES_ID_EVENT_EAGLES_EARNED";
	public const string achievement_50_kills = "PLAY_GAMES_ID_ACHIEVEMENT_50_KILLS";
	public const string event_gold_earned = "PLAY_GAMES_ID_EVENT_GOLD_EARNED";
	public const string achievement_metro_completed = "PLAY_GAMES_ID_ACHIEVEMENT_METRO_COMPLETED";
	public const string event_mission_completed = "PLAY_GAMES_ID_EVENT_MISSION_COMPLETED";
	public const string achievement_100_kills = "PLAY_GAMES_ID_ACHIEVEMENT_100_KILLS";
	public const string event_mission_started = "PLAY_GAMES_ID_EVENT_MISSION_STARTED";
}
