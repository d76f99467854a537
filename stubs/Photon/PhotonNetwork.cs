// Stand-in for PUN's PhotonNetwork: there is no Photon server, so connecting and joining make an offline room on this
// machine, as PUN's offline mode does; the callbacks reach every active behaviour by message on the next tick.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
    static readonly List<KeyValuePair<string, object>> callbacks = new List<KeyValuePair<string, object>>();
    static PhotonHandler handler;
    static bool connectedState;
    static PhotonPlayer masterPlayer;

    public static bool autoJoinLobby { get; set; } = true;
    public static bool automaticallySyncScene { get; set; }
    public static NetworkingPeer networkingPeer { get; } = new NetworkingPeer();

    /// The local player; its UserId is its nickname (else a new id) from the moment it connects, as no auth server assigns one.
    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(true, -1, "");
    public static Room room { get; private set; }

    public static string playerName
    {
        get { return player.NickName; }
        set { player.NickName = value; }
    }

    public static bool connected { get { return connectedState; } }

    /// Setting it connects at once to the offline "master" (OnConnectedToMaster follows); clearing it disconnects.
    public static bool offlineMode
    {
        get { return isOffline; }
        set
        {
            if (value == isOffline) return;
            if (value)
            {
                Connect();
                isOffline = true;
                Send("OnConnectedToMaster");
            }
            else
            {
                isOffline = false;
                Disconnect();
            }
        }
    }

    static bool isOffline;

    public static PhotonPlayer[] playerList { get { return room == null ? new PhotonPlayer[0] : new[] { player }; } }
    public static PhotonPlayer[] otherPlayers { get { return new PhotonPlayer[0]; } }
    public static PhotonPlayer masterClient { get { return isOffline ? player : room == null ? null : masterPlayer; } }
    public static bool isMasterClient { get { return isOffline || (room != null && masterPlayer == player); } }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (connectedState)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'.");
            return false;
        }
        Connect();
        Send("OnConnectedToPhoton");
        Send(autoJoinLobby ? "OnJoinedLobby" : "OnConnectedToMaster");
        return true;
    }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        var options = new RoomOptions { MaxPlayers = expectedMaxPlayers, CustomRoomProperties = expectedCustomRoomProperties };
        return EnterRoom("offline room", options, "JoinRandomRoom");
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        return EnterRoom(roomName ?? Guid.NewGuid().ToString(), roomOptions ?? new RoomOptions(), "CreateRoom");
    }

    /// Leaves the room, if any, and the connection; OnDisconnectedFromPhoton follows.
    public static void Disconnect()
    {
        if (!connectedState) return;
        connectedState = false;
        isOffline = false;
        room = null;
        masterPlayer = null;
        player.ID = -1;
        Send("OnDisconnectedFromPhoton");
    }

    /// The master client may drop a player from the room; the only player here is the local one, who is disconnected.
    public static void CloseConnection(PhotonPlayer kickPlayer)
    {
        if (!isMasterClient)
        {
            Debug.LogError("CloseConnection: Only the masterclient can kick another player.");
            return;
        }
        if (kickPlayer == player) Disconnect();
    }

    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (room == null || !playerList.Contains(masterClientPlayer)) return false;
        if (masterPlayer != masterClientPlayer)
        {
            masterPlayer = masterClientPlayer;
            Send("OnMasterClientSwitched", masterClientPlayer);
        }
        return true;
    }

    static void Connect()
    {
        EnsureHandler();
        connectedState = true;
        if (string.IsNullOrEmpty(player.UserId))
            player.UserId = string.IsNullOrEmpty(player.NickName) ? Guid.NewGuid().ToString() : player.NickName;
    }

    static bool EnterRoom(string name, RoomOptions options, string operation)
    {
        if (!connectedState || room != null)
        {
            Debug.LogError(operation + " failed. Client is " + (room != null ? "already in a room." : "not connected."));
            return false;
        }
        room = new Room(name, options);
        player.ID = 1;
        masterPlayer = player;
        Send("OnCreatedRoom");
        Send("OnJoinedRoom");
        return true;
    }

    /// Queues a PUN callback for every active behaviour on the next tick.
    static void Send(string message, object argument = null)
    {
        EnsureHandler();
        callbacks.Add(new KeyValuePair<string, object>(message, argument));
    }

    /// Makes the hidden PUN object; after EngineLoop.Reset (which destroys it) the network state starts afresh too.
    static void EnsureHandler()
    {
        if (handler != null) return;
        if (!ReferenceEquals(handler, null))
        {
            callbacks.Clear();
            connectedState = isOffline = false;
            room = null;
            masterPlayer = null;
            player = new PhotonPlayer(true, -1, player.NickName); // keeps the nickname the game set before connecting
        }
        var go = new GameObject("PhotonMono");
        go.hideFlags = HideFlags.HideAndDontSave;
        UnityEngine.Object.DontDestroyOnLoad(go);
        handler = go.AddComponent<PhotonHandler>();
    }

    internal static void DispatchCallbacks()
    {
        var due = callbacks.ToList();
        callbacks.Clear();
        foreach (var c in due) EngineLoop.SendToAll(c.Key, c.Value);
    }
}

/// PUN's hidden behaviour: hands out the queued callbacks each frame.
class PhotonHandler : UnityEngine.MonoBehaviour
{
    void Update() { PhotonNetwork.DispatchCallbacks(); }
}
