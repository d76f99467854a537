/*
 * Plain serializable data holders for users, invitations, friend lists and leaderboards, nested in
 * one outer class. User and both score classes can flatten themselves into string-keyed
 * dictionaries whose keys repeat the field names. The list-holding classes and User implement
 * ICloneable to hand out copies whose lists can be changed without touching the source.
 */
using System;
using System.Collections.Generic;

public class FirebaseDbNodes
{
    /// <summary>
    /// A player record made only of string fields.
    /// </summary>
    [Serializable]
    public class User : ICloneable
    {
        public string name;
        public string deltaDnaId;
        public string facebookId;
        public string gamecenterId;
        public string playgamesId;
        public string timestamp;

        /// <summary>
        /// Each parameter defaults to an empty string, so fields stay non-null unless a caller
        /// passes null on purpose.
        /// </summary>
        public User(string username="", string deltaId="", string facebookId="", string gamecenterId = "",
            string playgamesId = "", string timestamp = "")
        {
            this.name = username;
            this.deltaDnaId = deltaId;
            this.facebookId = facebookId;
            this.gamecenterId = gamecenterId;
            this.playgamesId = playgamesId;
            this.timestamp = timestamp;
        }

        /// <summary>
        /// Copies all six fields into a fresh User; since strings are immutable, changing a field
        /// on the clone never affects the source.
        /// </summary>
        public object Clone()
        {
            var userClone = new User(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
            userClone.name = this.name;
            userClone.deltaDnaId = this.deltaDnaId;
            userClone.facebookId = this.facebookId;
            userClone.gamecenterId = this.gamecenterId;
            userClone.playgamesId = this.playgamesId;
            userClone.timestamp = this.timestamp;

            return userClone;
        }

        /// <summary>
        /// The first four keys are always present, even when their value is null or empty.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>{
                {"name", name},
                {"deltaDnaId", deltaDnaId},
                {"facebookId", facebookId},
                {"timestamp", timestamp}
            };

            // Both optional ids are added only when they are non-null and non-empty; a user whose
            // gamecenterId is "G1" and whose playgamesId is "" yields five keys, with playgamesId
            // left out.
            if (!string.IsNullOrEmpty(gamecenterId))
            {
                dictionary.Add("gamecenterId", gamecenterId);
            }

            if (!string.IsNullOrEmpty(playgamesId))
            {
                dictionary.Add("playgamesId", playgamesId);
            }

            return dictionary;
        }
    }

    /// <summary>
    /// Has no constructor, so a new instance starts with a null receiverId and both flags false.
    /// </summary>
    [Serializable]
    public class Invitation
    {
        public string receiverId;
        public bool accepted;
        public bool prizeClaimed;
    }

    [Serializable]
    public class FriendsList : ICloneable
    {
        public List<string> friendsIds = new List<string>();

        /// <summary>
        /// The clone gets its own list; adding or removing ids on it leaves the source list as it
        /// was.
        /// </summary>
        public object Clone()
        {
            var friendsListClone = new FriendsList();
            friendsListClone.friendsIds.AddRange(friendsIds);

            return friendsListClone;
        }
    }

    [Serializable]
    public class LeaderboardScore
    {
        /// <summary>
        /// The type field is a free string and nothing here checks it against these two values.
        /// </summary>
        public const string timeScore = "time";
        public const string pointsScore = "points";

        public string userId;
        public int score;
        public string name;
        public string weapon;
        public string skin;
        public int rank;
        public string type;

        public LeaderboardScore(string userId="", int score=0, string name="", string weapon="", string skin="", int rank = 0, string type = "")
        {
            this.userId = userId;
            this.name = name;
            this.score = score;
            this.weapon = weapon;
            this.skin = skin;
            this.rank = rank;
            this.type = type;
        }

        /// <summary>
        /// Score and rank go in as boxed ints, while every other value is a string.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>{
                {"userId", userId},
                {"score", score},
                {"name", name},
                {"weapon", weapon},
                {"skin", skin},
                {"rank", rank},
                {"type", type}
            };

            return dictionary;
        }
    }

    [Serializable]
    public class Leaderboard : ICloneable
    {
        public List<LeaderboardScore> scores = new List<LeaderboardScore>();

        /// <summary>
        /// The clone gets a new list but shares the same LeaderboardScore objects, so editing a
        /// score through the clone also edits it in the source.
        /// </summary>
        public object Clone()
        {
            var lbClone = new Leaderboard();
            lbClone.scores.AddRange(scores);

            return lbClone;
        }
    }

    [Serializable]
    public class PvPLeaderboard : ICloneable
    {
        public List<PvPLeaderboardScore> scores = new List<PvPLeaderboardScore>();

        /// <summary>
        /// As with Leaderboard, only the list is new; the PvPLeaderboardScore entries are shared
        /// with the source.
        /// </summary>
        public object Clone()
        {
            var lbClone = new PvPLeaderboard();
            lbClone.scores.AddRange(scores);

            return lbClone;
        }
    }

    [Serializable]
    public class PvPLeaderboardScore
    {
        public string userId;
        public int score;
        public string name;
        public string weapon1;
        public string skin1;
        public string weapon2;
        public string skin2;

        /// <summary>
        /// Every parameter has a default, so a call with no arguments gives empty strings and a
        /// score of 0.
        /// </summary>
        public PvPLeaderboardScore(string userId = "", int score = 0, string name = "", string weapon1 = "", string skin1 = "", string weapon2="", string skin2="")
        {
            this.userId = userId;
            this.name = name;
            this.score = score;
            this.weapon1 = weapon1;
            this.skin1 = skin1;
            this.weapon2 = weapon2;
            this.skin2 = skin2;
        }

        public Dictionary<string, object> ToDictionary()
        {
            // Holds the player's two equipped weapons, each with its skin; every key is always
            // present.
            Dictionary<string, object> dictionary = new Dictionary<string, object>{
                {"userId", userId},
                {"score", score},
                {"name", name},
                {"weapon1", weapon1},
                {"skin1", skin1},
                {"weapon2", weapon2},
                {"skin2", skin2}
            };

            return dictionary;
        }
    }
}
