// Stand-ins for PUN's small types: players, rooms and their options, targets, message info, stream, causes, RPC mark.
using System;
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    internal PhotonPlayer(bool isLocal, int id, string nickName)
    {
        IsLocal = isLocal;
        ID = id;
        NickName = nickName;
    }

    public int ID { get; internal set; }
    public bool IsLocal { get; private set; }
    public string NickName { get; set; }
    public string UserId { get; internal set; }

    public override string ToString() { return "#" + ID.ToString("00") + " '" + NickName + "'"; }
}

public class Room
{
    internal Room(string name, RoomOptions options)
    {
        Name = name;
        MaxPlayers = options.MaxPlayers;
        IsOpen = options.IsOpen;
        IsVisible = options.IsVisible;
        CustomProperties = options.CustomRoomProperties ?? new Hashtable();
    }

    public string Name { get; private set; }
    public int MaxPlayers { get; set; }
    public bool IsOpen { get; set; }
    public bool IsVisible { get; set; }
    public Hashtable CustomProperties { get; private set; }
    public int PlayerCount { get { return PhotonNetwork.playerList.Length; } }
}

public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsOpen = true;
    public bool IsVisible = true;
    public int PlayerTtl;
    public bool PublishUserId;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby = new string[0];
}

public class TypedLobby
{
    public string Name;
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public enum DisconnectCause
{
    DisconnectByServerUserLimit, ExceptionOnConnect, DisconnectByServerTimeout, DisconnectByServerLogic, Exception, InvalidAuthentication,
    MaxCcuReached, InvalidRegion, SecurityExceptionOnConnect, DisconnectByClientTimeout, InternalReceiveException, AuthenticationTicketExpired
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
    {
        sender = player;
        this.timestamp = timestamp;
        photonView = view;
    }
}

public class PhotonStream
{
    /// <summary>
    /// Holds only the direction; PUN's stream also carries the values through SendNext and
    /// ReceiveNext.
    /// </summary>
    public bool isWriting { get; internal set; }
    public bool isReading { get { return !isWriting; } }
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

/// PUN's connection object; only its settings are kept.
public class NetworkingPeer
{
    /// <summary>
    /// Only stored; in PUN it is the milliseconds of silence after which the connection drops.
    /// </summary>
    public int DisconnectTimeout { get; set; } = 10000;
}
