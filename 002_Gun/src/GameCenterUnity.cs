using UnityEngine;

/// <summary>
/// The game's bridge to the platform's social service (Game Center on iOS).
/// </summary>
public static class GameCenterUnity
{
    /// <summary>
    /// True once the signed-in player's friend list has been loaded.
    /// </summary>
    public static bool AreFriendsReady()
    {
        return Social.localUser != null && Social.localUser.authenticated && Social.localUser.friends != null && Social.localUser.friends.Length > 0;
    }
}
