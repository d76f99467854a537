/*
 * Maps each leaderboard enum value to a platform leaderboard id and a localization key, both
 * stored in an attribute on the enum field and read back by reflection. Scores go to the platform
 * through Unity's Social API, only for a signed-in player, and the result is logged.
 */
using Facebook.Unity;
using System.ComponentModel;
using UnityEngine;

public static class LeaderboardManager
{
    public enum Leaderboards
    {
        [LeaderboardDescription(leaderboardLifetimeKills, "leaderboardLifetimeKills")]
        lifetimeKills,
        [LeaderboardDescription(leaderboardLifetimeHeadshots, "leaderboardLifetimeHeadshots")]
        lifetimeHeadshots
    }

    private const string leaderboardLifetimeKills = "LEADERBOARD_ID_LIFETIME_KILLS";
    private const string leaderboardLifetimeHeadshots = "LEADERBOARD_ID_LIFETIME_HEADSHOTS";

    public static string GetLeaderboardId(Leaderboards value)
    {
        // Takes the first LeaderboardDescription attribute on the member's field, so every member
        // must carry one or indexing [0] throws.
        return ((LeaderboardDescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(LeaderboardDescriptionAttribute), false))[0].Description;
    }

    public static string GetLeaderboardLocalizedName(Leaderboards value)
    {
        // Uses the same lookup as GetLeaderboardId but passes the stored key through
        // Localization.Get.
        return Localization.Get(((LeaderboardDescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(LeaderboardDescriptionAttribute), false))[0].localizedName);
    }

    public static void PostLeaderboardScore(Leaderboards leaderboard, int score)
    {
        // Only a signed-in player has a platform leaderboard to post to.
        if (SocialManager.IsSignedIn)
        {
            Social.ReportScore(score, GetLeaderboardId(leaderboard), success => DDebug.Log("Leaderboard " + leaderboard + " score " + score + " posted: " + success));
        }
    }

    public class LeaderboardDescriptionAttribute : DescriptionAttribute
    {
        public string localizedName;

        public LeaderboardDescriptionAttribute(string id, string localizedName)
        {
            // DescriptionAttribute.Description returns this DescriptionValue, so the id is what
            // GetLeaderboardId reads.
            this.DescriptionValue = id;
            this.localizedName = localizedName;
        }
    }
}
