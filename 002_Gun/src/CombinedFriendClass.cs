/*
 * Holds a friend's display name, Facebook id and player flag, and keeps static dictionaries of
 * friend textures and integer scores keyed by string that every instance shares.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;

public class CombinedFriendClass {
    public string name;
    public string facebookID;
    public bool isPlayer;
	
    bool fbImageDownloaded = false;
    Dictionary<string, object> fbFriend;
    public Texture2D image;
    
    public static Dictionary<string, Texture2D> facebookFriendsImages = new Dictionary<string, Texture2D>();
    public static Dictionary<string, int> facebookFriendsScores = new Dictionary<string, int>();
    
    public CombinedFriendClass(string facebookId) {
        this.facebookID = facebookId;
    }

    /// <summary>
    /// Of the arguments, only fbId, name and isPlayer are stored on the object.
    /// </summary>
    public CombinedFriendClass (string id, string fbId, string gcId, string name, int score = 0, int rank = 0, bool isPlayer = false) {
        this.facebookID = fbId;
        this.name = name;
        this.isPlayer = isPlayer;
    }

    /// <summary>
    /// Reads first_name from the fbFriend dictionary, and returns an empty string when the
    /// dictionary is null or has no such key.
    /// </summary>
    public string FBName {
        get {
            if (fbFriend != null) {
                if (fbFriend.ContainsKey("first_name")) {
                    return fbFriend["first_name"].ToString();
                }
            }
            return string.Empty;
        }
    }
    
    static List<string> fbImageQueue = new List<string>();
    static string currentFBImageID = null;
    static int fbImageRequests = 0;
}
