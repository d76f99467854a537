/*
 * Runs a two-player real-time match over Google Play Games. It creates a quick-match room, then
 * `OngoingMatch` steps through a chain of coroutines: hello, ready-up handshake, ping, level-load
 * handshake, timed start and the playing clock. Event handlers and decoded network packages only
 * flip shared boolean flags, and the coroutines poll those flags every half second. Incoming bytes
 * are routed by package type and re-dispatched as typed events. `ResetState` puts every flag and
 * clock back to its idle value and stops all running coroutines.
 */
using System;
using System.Collections;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;
using Debug = DDebug;
using Participant = GooglePlayGames.BasicApi.Multiplayer.Participant;

public sealed class GooglePlayGamesMultiplayerMatch : MultiplayerMatch, RealTimeMultiplayerListener
{
	private Participant localPlayer;
	/// <summary>
	/// Measures round-trip latency to the opponent; it is replaced with a fresh instance on every
	/// reset.
	/// </summary>
	private MultiplayerPing ping;
	
	/// <summary>
	/// Each of these four flags is set by an event handler and read by the polling loops in
	/// `WaitForPlayersToReadyUp` and `WaitForPlayersToLoadLevel`.
	/// </summary>
	private bool opponentIsReady;
	private bool playerIsReady;
	
	private bool playerLoadedLevel;
	private bool opponentLoadedLevel;
	
	/// <summary>
	/// Gate for the non-host side only; `OnStartRequested` clears it once the delay from the host's
	/// start package has elapsed.
	/// </summary>
	private bool waitForMatchToStart;

	private void Awake()
	{
		MatchStatus = Status.idle;
		Instance = this;

		// `MatchStatus` was set to idle just above, so this first reset always dispatches the
		// canceled event, not the ended one.
		ResetState();
	}

	public override void StartQuickPlayGame()
	{
		StartCoroutine(CreateQuickPlayRoom());
	}

	public override void SendDataPackage(MultiplayerDataPackage package, bool isReliable)
	{
	}

	public override void LeaveMatch()
	{
	}

	private void ResetState()
	{
		Debug.Log("Reset multiplayer match status", LogTags.pvp);

		// The status must be checked before it is overwritten with idle below, or an ongoing match
		// would be reported as canceled.
		if (MatchStatus == Status.ongoing)
		{
			Evt.Dispatch(MultiplayerMatch.EVENT_MATCH_ENDED);
		}
		else
		{
			Evt.Dispatch(MultiplayerMatch.EVENT_MATCH_CANCELED);
		}
		
		ping = new MultiplayerPing();

		opponentIsReady = false;
		playerIsReady = false;

		playerLoadedLevel = false;
		opponentLoadedLevel = false;

		IsHost = false;
		localPlayer = null;
		
		OngoingMatchStatus = OngoingMatchDetailedStatus.waitForPlayersToReadyUp;
		MatchStatus = Status.idle;

		waitForMatchToStart = true;

		LocalGameTime = 0f;
		HostGameTime = 0f;
		
		Opponent = null;
		
		// This stops every coroutine on this component, including the room-creation retry loop and
		// the `OngoingMatch` chain.
		StopAllCoroutines();
		
		Evt.Unregister(EVENT_LOCAL_PLAYER_IS_READY, OnPlayerIsReady);
		EvtBase<EvtDelegate<ReadyToPlayPackage>>.Unregister(EVENT_PACKAGE_RECEIVED, OnReadyToPlayPackageReceived);
		Evt.Unregister(EVENT_LOCAL_PLAYER_IS_READY, OnLevelLoaded);
	}

	private IEnumerator CreateQuickPlayRoom()
	{
		// Does nothing unless the user is signed in and no match is already connecting or running.
		if (SocialManager.IsSignedIn && MatchStatus == Status.idle)
		{
			while (true)
			{
				// create room
				Debug.Log("CreateQuickPlayRoom", LogTags.pvp);
				MatchStatus = Status.connecting;

				// Asks for exactly one opponent (minimum 1, maximum 1) with variant 0, and
				// registers this object as the listener for room callbacks.
				GooglePlayGames.PlayGamesPlatform.Instance.RealTime.CreateQuickGame(1, 1, 0, this);

				// Suspends until something moves the status off connecting; any result other than
				// ongoing leads to another attempt after one second.
				yield return new WaitWhile(() => MatchStatus == Status.connecting);

				if (MatchStatus == Status.ongoing)
				{
					break;
				}

				yield return new WaitForSeconds(1f);
			}
		}
	}
	
	private IEnumerator OngoingMatch()
	{
		MatchStatus = Status.ongoing;
		OngoingMatchStatus = OngoingMatchDetailedStatus.waitForPlayersToReadyUp;
		 
		Evt.Dispatch(MultiplayerMatch.EVENT_OPPONENT_FOUND);
		// The hello package carries the local user name; the receiver stores it as `Opponent`.
		SendHelloPackage();

		yield return WaitForPlayersToReadyUp();

		yield return PingOpponent();
		yield return WaitForPlayersToLoadLevel();
		yield return WaitForGameToStart();
		yield return Playing();
	}

	private IEnumerator WaitForPlayersToReadyUp()
	{
		var waitTime = new WaitForSeconds(0.5f);
		var package = new ReadyToPlayPackage();
		bool packageSent = false;

		Debug.Log("WaitForPlayersToReadyUp", LogTags.pvp);

		OngoingMatchStatus = OngoingMatchDetailedStatus.waitForPlayersToReadyUp;

		Evt.Register(MultiplayerMatch.EVENT_LOCAL_PLAYER_IS_READY, OnPlayerIsReady);
		EvtBase<EvtDelegate<ReadyToPlayPackage>>.Register(MultiplayerMatch.EVENT_PACKAGE_RECEIVED, OnReadyToPlayPackageReceived);

		// Leaves the loop only after the local ready package has gone out and the opponent's has
		// arrived. While the local player is ready, the package is re-sent on every half-second
		// tick until the opponent answers.
		while (!packageSent || !opponentIsReady)
		{
			if (playerIsReady)
			{
				packageSent = true;
				
				SendDataPackage(package, true);
			}

			yield return waitTime;
		}

		Evt.Dispatch(EVENT_PLAYERS_ARE_READY);
		Debug.Log("WaitForPlayersToReadyUp - players are ready", LogTags.pvp);

		Evt.Unregister(EVENT_LOCAL_PLAYER_IS_READY, OnPlayerIsReady);
		EvtBase<EvtDelegate<ReadyToPlayPackage>>.Unregister(EVENT_PACKAGE_RECEIVED, OnReadyToPlayPackageReceived);
	}

	private IEnumerator PingOpponent()
	{
		Debug.Log("PingOpponent", LogTags.pvp);
		
		OngoingMatchStatus = OngoingMatchDetailedStatus.pinging;
		
		// Both sides start a ping, but only the host blocks until it is valid, because the host
		// needs it to compute the start delay.
		ping.CheckPing(this);

		if (IsHost)
		{
			Debug.Log("PingOpponent - waiting for valid ping", LogTags.pvp);
			
			yield return new WaitUntil(() => ping.IsValid);
			
			Debug.Log("PingOpponent - ping is valid", LogTags.pvp);
		}
	}
	
	private IEnumerator WaitForPlayersToLoadLevel()
	{
		var waitTime = new WaitForSeconds(0.5f);
		var package = new LevelLoadedPackage();
		bool packageSent = false;

		Debug.Log("WaitForPlayersToLoadLevel", LogTags.pvp);
		
		OngoingMatchStatus = OngoingMatchDetailedStatus.waitForPlayersToLoadLevel;

		// The local "loaded" flag is raised by the "ChallengeStarted" event, not by a dedicated
		// match event.
		Evt.Register("ChallengeStarted", OnLevelLoaded);

		// Same handshake as ready-up: the loaded package is resent every 0.5 s until
		// `OnLevelLoadedPackageReceived` sets `opponentLoadedLevel`.
		while (!packageSent || !opponentLoadedLevel)
		{
			if (playerLoadedLevel)
			{
				packageSent = true;
				SendDataPackage(package, true);
			}
			
			yield return waitTime;
		}
		
		Debug.Log("WaitForPlayersToLoadLevel - players are loaded", LogTags.pvp);

		Evt.Unregister("ChallengeStarted", OnLevelLoaded);
	}

	private IEnumerator WaitForGameToStart()
	{
		OngoingMatchStatus = OngoingMatchDetailedStatus.startCountdown;
		
		if (IsHost)
		{
			// estimate how much time we have to wait so both players have the starting package
			// and start playing at the same time
			// we have to send a delay amount so the clients can compensate their internal clocks 
			
			var package = new StartMatchPackage();

			package.delay = Math.Max(1f - ping.Ping.Seconds, 0f);
			
			// Example: with a ping of 0.2 s the guest is told to wait 0.8 s after receiving, while
			// the host waits 1.2 s before dispatching the start event. A ping of 1 s or more gives
			// a delay of 0.
			SendDataPackage(package, true);
			Debug.Log("Send match started package with " + package.delay + " delay", LogTags.pvp);

			yield return new WaitForSeconds(1f + ping.Ping.Seconds);
			
			Debug.Log("Match started", LogTags.pvp);
			Evt.Dispatch(MultiplayerMatch.EVENT_MATCH_STARTED);
		}
		else
		{
			Debug.Log("Wait for match started package", LogTags.pvp);
			
			yield return new WaitWhile(() => waitForMatchToStart);

			Debug.Log("Match started", LogTags.pvp);
			Evt.Dispatch(MultiplayerMatch.EVENT_MATCH_STARTED);
		}
	}

	private IEnumerator Playing()
	{
		var timer = 0f;
		var package = new SyncGameTimerPackage();

		// start the ping
		OngoingMatchStatus = OngoingMatchDetailedStatus.playing;
		ping.CheckPing(this);

		while (true)
		{
			// `unscaledDeltaTime` keeps the match clock running at real time, whatever the time
			// scale is.
			LocalGameTime += Time.unscaledDeltaTime;
			
			if (IsHost)
			{
				HostGameTime = LocalGameTime;

				timer -= Time.unscaledDeltaTime;

				// `timer` starts at 0, so the first sync goes out on the first frame where a valid
				// ping is available and no ping is in flight; after that it goes out at most every
				// 5 s.
				if (!ping.IsPinging && ping.IsValid && timer < 0f)
				{
					// fire latency sync package
					timer = 5f;
					package.hostGameTime = HostGameTime;
					package.ping = ping.Ping.Seconds;

					SendDataPackage(package, false);
				}
			}
			else
			{
				// The guest advances its copy of the host clock locally between sync packages,
				// which then overwrite it.
				HostGameTime += Time.unscaledDeltaTime;
			}
			
			yield return null;
		}
	}

	private void SendHelloPackage()
	{
		var package = new HelloPackage();
		
		package.opponent.name = Social.localUser.userName;
		
		SendDataPackage(package, true);
	}
	
	
	//////////////////////
	// event handling
	//////////////////////

	private void OnPlayerIsReady()
	{
		playerIsReady = true;
	}

	private void OnLevelLoaded()
	{
		playerLoadedLevel = true;
	}

	private void OnReadyToPlayPackageReceived(ReadyToPlayPackage package)
	{
		opponentIsReady = true;
	}
	
	//
	// RealTimeMultiplayerListener
	// internal notifications
	//
	
	void RealTimeMultiplayerListener.OnLeftRoom()
	{
		Debug.Log("OnLeftRoom", LogTags.pvp);
		
		LeaveMatch();
	}

	void RealTimeMultiplayerListener.OnParticipantLeft(Participant participant)
	{
		Debug.Log("OnParticipantLeft", LogTags.pvp);
		
		LeaveMatch();
	}

	void RealTimeMultiplayerListener.OnPeersConnected(string[] participantIds)
	{
		Debug.Log("OnPeersConnected: " + string.Join(", ", participantIds), LogTags.pvp);
	}

	void RealTimeMultiplayerListener.OnPeersDisconnected(string[] participantIds)
	{
		Debug.Log("OnPeersDisconnected: " + string.Join(", ", participantIds), LogTags.pvp);
		
		LeaveMatch();
	}

	void RealTimeMultiplayerListener.OnRoomConnected(bool success)
	{
	}

	void RealTimeMultiplayerListener.OnRoomSetupProgress(float percent)
	{
		Debug.Log("OnRoomSetupProgress percent = " + percent, LogTags.pvp);
	}

	void RealTimeMultiplayerListener.OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data)
	{
		// Any package that arrives while the match is not ongoing is dropped without being
		// decoded.
		if (MatchStatus == Status.ongoing)
		{
			switch (MultiplayerDataPackage.GetPackageType(data))
			{
				case AvailableDataPackages.pingPackage:
					OnPingReceived(data);
					break;

				case AvailableDataPackages.playerShootPackage:
					OnPlayerShootPackageReceived(data);
					break;

				case AvailableDataPackages.readyToPlayPackage:
					OnReadyToPlayPackageReceived(data);
					break;
				
				case AvailableDataPackages.syncGameTimePackage:
					OnSyncGameTimePackageReceived(data);
					break;
				
				case AvailableDataPackages.startMatchPackage:
					OnStartMatchPackageReceived(data);
					break;
				
				case AvailableDataPackages.helloPackage:
					OnHelloPackageReceived(data);
					break;
				
				case AvailableDataPackages.levelLoadedPackage:
					OnLevelLoadedPackageReceived(data);
					break;

				default:
					// Only the first byte is logged, which is the byte used to identify the
					// package type; a null or empty array logs an empty string.
					Debug.Log("OnRealTimeMessageReceived: Invalid package received " + (data == null || data.Length == 0 ? string.Empty : data[0].ToString()), LogTags.pvp);
					break;
			}
		}
	}
	
	private void OnPingReceived(byte[] data)
	{
		// pings are control by match
	}
	
	private void OnPlayerShootPackageReceived(byte[] data)
	{
		var package = new PlayerShootPackage();

		if (package.Deserialize(data))
		{
			Evt<PlayerShootPackage>.Dispatch(EVENT_PACKAGE_RECEIVED, package);
		}
	}

	/// <summary>
	/// This byte-array overload decodes the package and raises the typed event, which the
	/// `ReadyToPlayPackage` overload above receives while it is registered.
	/// </summary>
	private void OnReadyToPlayPackageReceived(byte[] data)
	{
		var package = new ReadyToPlayPackage();

		if (package.Deserialize(data))
		{
			Evt<ReadyToPlayPackage>.Dispatch(EVENT_PACKAGE_RECEIVED, package);
		}
	}
	
	private void OnSyncGameTimePackageReceived(byte[] data)
	{
		var package = new SyncGameTimerPackage();

		if (package.Deserialize(data))
		{
			if (!IsHost)
			{
				// Adds the reported ping to the host's time. Example: a host time of 12.0 with a
				// ping of 0.1 sets the guest's `HostGameTime` to 12.1.
				HostGameTime = package.hostGameTime + package.ping;
			}
			
			Evt<SyncGameTimerPackage>.Dispatch(EVENT_PACKAGE_RECEIVED, package);
		}
	}
	
	private void OnStartMatchPackageReceived(byte[] data)
	{
		var package = new StartMatchPackage();
		
		if (package.Deserialize(data))
		{
			if (!IsHost)
			{
				// Only the guest honors the start delay; the host has its own wait in
				// `WaitForGameToStart`.
				StartCoroutine(OnStartRequested(package.delay));
			}
			
			Evt<StartMatchPackage>.Dispatch(EVENT_PACKAGE_RECEIVED, package);
		}
	}

	private IEnumerator OnStartRequested(float delay)
	{
		yield return new WaitForSeconds(delay);

		waitForMatchToStart = false;
	}

	private void OnHelloPackageReceived(byte[] data)
	{
		var package = new HelloPackage();

		if (package.Deserialize(data))
		{
			// A new `OpponentData` is created on every hello, so a repeated hello replaces the
			// previous opponent.
			Opponent = new OpponentData();
			Opponent.name = package.opponent.name;
			
			Evt<HelloPackage>.Dispatch(EVENT_PACKAGE_RECEIVED, package);
		}
	}

	private void OnLevelLoadedPackageReceived(byte[] data)
	{
		var package = new LevelLoadedPackage();

		if (package.Deserialize(data))
		{
			opponentLoadedLevel = true;

			Evt<LevelLoadedPackage>.Dispatch(EVENT_PACKAGE_RECEIVED, package);
		}
	}
}
