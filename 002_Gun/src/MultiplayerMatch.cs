/*
 * Abstract Unity component for a match session: it exposes one static Instance, the match and
 * per-phase status, host and player ids, game clocks and opponent data, while subclasses implement
 * matchmaking, sending packages and leaving.
 */
using UnityEngine;

public abstract class MultiplayerMatch : MonoBehaviour
{
    public enum Status
    {
        idle,
        connecting,
        ongoing
    }

    public enum OngoingMatchDetailedStatus
    {
        waitForPlayersToReadyUp,
        waitForPlayersToLoadLevel,
        pinging,
        startCountdown,
        playing
    }

    public class OpponentData
    {
        public string name;
    }

    /// <summary>
    /// Event names; the ping code registers its handler for received packages under
    /// EVENT_PACKAGE_RECEIVED.
    /// </summary>
    public const string EVENT_PACKAGE_RECEIVED = "pvp.packageReceivedEvent";
    public const string EVENT_LOCAL_PLAYER_IS_READY = "pvp.playerIsReadyToPlay";
    public const string EVENT_PLAYERS_ARE_READY = "pvp.playersAreReadyToPlay";
    public const string EVENT_LEVEL_LOADED = "ChallengeStarted";
    public const string EVENT_MATCH_STARTED = "pvp.matchStarted";
    public const string EVENT_OPPONENT_FOUND = "pvp.opponentFound";
    public const string EVENT_MATCH_ENDED = "pvp.matchEnded";
    public const string EVENT_MATCH_CANCELED = "pvp.matchCanceled";

    /// <summary>
    /// Read by package constructors to stamp the sender and by the ping code; OnDestroy sets it
    /// back to null.
    /// </summary>
    public static MultiplayerMatch Instance { get; set; }        

	public OngoingMatchDetailedStatus OngoingMatchStatus { get; protected set; }
    public Status MatchStatus { get; protected set; }

    public bool IsHost { get; protected set; }

    public float LocalGameTime { get; protected set; }
    public float HostGameTime { get; protected set; }

    /// <summary>
    /// Each new package copies this id as its sender while Instance is set.
    /// </summary>
    public int LocalPlayerId { get; protected set; }

    public int HostPlayerId { get; protected set; }

    public OpponentData Opponent { get; protected set; }

    private void OnDestroy()
    {
        Instance = null;
    }

    public abstract void StartQuickPlayGame();

    public abstract void SendDataPackage(MultiplayerDataPackage package, bool isReliable);

    public abstract void LeaveMatch();
}
