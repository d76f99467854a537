/*
 * Holds one cache object for each kind of database data: a collection for users, and single
 * entries for the friends list and four shooting range leaderboards. Every field is readonly, so
 * callers update a cache's contents rather than replacing it.
 */
namespace Gun.FirebaseManagment
{
    /// <summary>
    /// The database data kept between requests: users by id, the friends list and the shooting
    /// range leaderboards.
    /// </summary>
    public class FirebaseDbDataCache
    {
        public readonly CachedDataCollection<FirebaseDbNodes.User> users = new CachedDataCollection<FirebaseDbNodes.User>();

        public readonly CachedData<FirebaseDbNodes.FriendsList> friendsList = new CachedData<FirebaseDbNodes.FriendsList>();

        /// <summary>
        /// Daily and weekly boards, local and global alike, each get their own entry, so refreshing
        /// one board leaves the others untouched.
        /// </summary>
        public readonly CachedData<FirebaseDbNodes.Leaderboard> dailyShootingRangeLeaderboard = new CachedData<FirebaseDbNodes.Leaderboard>();

        public readonly CachedData<FirebaseDbNodes.Leaderboard> weeklyShootingRangeLeaderboard = new CachedData<FirebaseDbNodes.Leaderboard>();

        public readonly CachedData<FirebaseDbNodes.Leaderboard> dailyGlobalShootingRangeLeaderboard = new CachedData<FirebaseDbNodes.Leaderboard>();

        public readonly CachedData<FirebaseDbNodes.Leaderboard> weeklyGlobalShootingRangeLeaderboard = new CachedData<FirebaseDbNodes.Leaderboard>();
    }
}
