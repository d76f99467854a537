/*
 * Runs the PvP lobby screen. Rank, country and gear for each player arrive as separate
 * PhotonMultiplayerManager events; they are merged into playerToInfo and drawn into the lobby
 * slots. After a scene load, the local player is marked ready and the code polls until the manager
 * reports every player ready. It then runs a countdown, starts the mission and destroys this
 * object. Ready-status changes also start a timeout. On timeout, a lone player stops waiting, the
 * master client drops unready humans, and other clients pick the next host. Coroutine handles are
 * kept so StartGame and OnePlayerLeftInGame can stop both waits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Gun.PvP {
	public class MultiplayerLobbyPlayerInfo : MonoBehaviour {
		public struct Events {
			/// <summary>
			/// Handled by OnLobbyStatusChanged, which shows the string in the _status label after
			/// the "STATUS: " prefix.
			/// </summary>
			public const string LOBBY_STATUS_CHANGED = "LobbyStatusChanged";
		}

		/// <summary>
		/// Lobby data for one player, keyed by name in playerToInfo. Rank, gear and country come
		/// from separate events in any order, so any of them may still be null when the lobby is
		/// drawn.
		/// </summary>
		private class PvPPlayerInfo {
			public PvPWeaponInfo weaponInfo;
			public PvPRank playerRank;
			public string playerName;
			public string countryISOCode;
		}
		private class PvPWeaponInfo {
			public string playerName;
			public string primaryWeapon;
			public string primarySkin;
			public string secondaryWeapon;
			public string secondarySkin;

			public PvPWeaponInfo(string playerName, string primaryWeapon, string primarySkin, string secondaryWeapon, string secondarySkin) {
				this.playerName = playerName;
				this.primaryWeapon = primaryWeapon;
				this.primarySkin = primarySkin;
				this.secondaryWeapon = secondaryWeapon;
				this.secondarySkin = secondarySkin;
			}
		}

		/// <summary>
		/// Seconds WaitForTimeout waits before it calls Timeout.
		/// </summary>
		private const int TIMEOUT_TIME = 999;
		/// <summary>
		/// Countdown starts the animator and then waits COUNTDOWN_TIME - 0.5 = 3.5 seconds before
		/// it begins the mission.
		/// </summary>
		private const int COUNTDOWN_TIME = 4;
		[SerializeField] private Text _countdown;
		/// <summary>
		/// Lobby slots. RefreshLobby fills them by index from playerToInfo, and RefreshReadyView
		/// fills them from the manager's connected players.
		/// </summary>
		[SerializeField] private List<MultiplayerLobbyEntry> players;
		[SerializeField] private Text _numOfConnectedPlayers;
		[SerializeField] private Animator _countdownAnimator;
		[SerializeField] private Text _status;

		private int _countdownValue;
		private Dictionary<string, PvPPlayerInfo> playerToInfo = new Dictionary<string, PvPPlayerInfo>();
		/// <summary>
		/// Replaced in Start by pmm.choosenMaxPlayers. It is the "m" in the "n / m players" label
		/// and the base for the dummy count in BeginMission.
		/// </summary>
		private int _requiredNumOfPlayers = 2;
		private PhotonMultiplayerManager pmm;

		private bool _lobbyEnteranceReportedToAnalytics;
		/// <summary>
		/// Holds the whole second at Start, then BeginMission turns it into elapsed seconds: start
		/// at 120.7 s stores 120, and a mission beginning at 185.2 s gives 185 - 120 = 65.
		/// </summary>
		private int _awaitingTime;

		private bool _isWaitingForTimeout;

		/// <summary>
		/// Non-null while a timeout is pending; ReadyStatusChanged only starts a new timeout when
		/// this is null.
		/// </summary>
		private Coroutine _waitForTimeoutCroutine;
		private Coroutine _waitForPlayersCoroutine;

		/// <summary>
		/// Keeps WaitForPlayers from being added to sceneLoaded twice, or removed when it was never
		/// added.
		/// </summary>
		private bool _waitForPlayersHandlerAdded;

		#region Unity messages

		/// <summary>
		/// pmm is only assigned in Start. Handlers that read it (RefreshReadyView,
		/// PlayerDisconnected, HostChanged) need Start to have run before their events arrive.
		/// </summary>
		private void OnEnable() {
			EvtBase<EvtDelegate<string>>.Register(Events.LOBBY_STATUS_CHANGED, OnLobbyStatusChanged);
			EvtBase<EvtDelegate>.Register("PhotonMultiplayerManager.PlayerConnected", RefreshLobby);
			EvtBase<EvtDelegate>.Register("PhotonMultiplayerManager.PlayerIsReady", ReadyStatusChanged);
			EvtBase<EvtDelegate<string>>.Register("PhotonMultiplayerManager.PlayerDisconnected", PlayerDisconnected);
			EvtBase<EvtDelegate<string, int>>.Register("PhotonMultiplayerManager.PlayerSendHisRank", OnPlayerRankInfoCome);
			EvtBase<EvtDelegate<string, string>>.Register("PhotonMultiplayerManager.PlayerSendHisCountryCdoe", OnPlayerCountryCodeCome);
			EvtBase<EvtDelegate<string, string, string, string, string>>.Register("PhotonMultiplayerManager.PlayerSendHisGear", OnNewGearInfoCome);
			EvtBase<EvtDelegate>.Register("PhotonMultiplayerManager.MasterClientSwitched", HostChanged);
		}
		private void Start() {
			pmm = PhotonMultiplayerManager.Instance;
			_awaitingTime = (int)Time.realtimeSinceStartup;

			_requiredNumOfPlayers = pmm.choosenMaxPlayers;

			// From here on, every scene load calls WaitForPlayers.
			AddWaitForPlayersHandler();
		}
		#endregion

		#region Respond on views

		/// <summary>
		/// Turns the points into a rank and stores it, creating the entry if this is the first data
		/// for that player, then redraws the lobby.
		/// </summary>
		private void OnPlayerRankInfoCome(string playerName, int playerPoints) {
			var rank = PvPRankManager.Instance.GetRankForPoints (playerPoints);
			if (playerToInfo.ContainsKey (playerName)) {
				playerToInfo [playerName].playerRank = rank;
			} else {
				var playerInfo = new PvPPlayerInfo () { playerName = playerName, playerRank = rank };
				playerToInfo.Add (playerName, playerInfo);
			}
			RefreshLobby ();
		}

		/// <summary>
		/// Same create-or-update pattern as the rank handler; the id passed in is both the
		/// dictionary key and the stored playerName.
		/// </summary>
		private void OnPlayerCountryCodeCome(string playerID, string countryISOCode) {
			if (!playerToInfo.ContainsKey (playerID)) {
				var playerInfo = new PvPPlayerInfo () { playerName = playerID };
				playerToInfo.Add (playerID, playerInfo);
			}
			playerToInfo [playerID].countryISOCode = countryISOCode;
			RefreshLobby ();
		}

		/// <summary>
		/// Replaces any gear received earlier with a new PvPWeaponInfo, creating the player entry
		/// if needed.
		/// </summary>
		private void OnNewGearInfoCome(string playerName, string primaryWeapon, string primarySkin, string secondaryWeapon, string secondarySkin) {
			if (playerToInfo.ContainsKey (playerName)) {
				playerToInfo [playerName].weaponInfo = new PvPWeaponInfo (playerName, primaryWeapon, primarySkin, secondaryWeapon, secondarySkin);
			} else {
				var playerInfo = new PvPPlayerInfo () { playerName = playerName, weaponInfo = new PvPWeaponInfo (playerName, primaryWeapon, primarySkin, secondaryWeapon, secondarySkin)};
				playerToInfo.Add (playerName, playerInfo);
			}
			RefreshLobby();
		}
		private void OnLobbyStatusChanged(string newStatus) {
			_status.text = "STATUS: " + newStatus;
		}

		/// <summary>
		/// The two helper scenes are matched case-insensitively and ignored, so only other scene
		/// loads start the wait. In the offline editor test nothing starts here.
		/// </summary>
		private void WaitForPlayers(Scene scene, LoadSceneMode mode) {
			if (scene.name.ToLower() == "pvpmusic" || scene.name.ToLower() == "sharedscene") {
				return;
			}
			if (!PvPSniperMission.OfflineTestInEditor) {
				pmm.Log ("WaitingForReadyPlayers");
				PhotonMultiplayerManager.Instance.ChangeLobbyStatus (PhotonMultiplayerManager.LobbyState.WAITING_FOR_PLAYERS_READY, "WAITING FOR READY");
				// Each qualifying load starts another coroutine and overwrites the handle, so
				// KillWaitForPlayersCoroutine can only stop the latest one.
				_waitForPlayersCoroutine = StartCoroutine (WaitForAllPlayers ());
			}
		}
		#endregion

		#region MonoBehaviour

		/// <summary>
		/// The handle is nulled so ReadyStatusChanged's null check can start a fresh timeout later.
		/// </summary>
		private void KillWaitForTimeoutCroutine() {
			if (_waitForTimeoutCroutine != null) {
				StopCoroutine (_waitForTimeoutCroutine);
				_waitForTimeoutCroutine = null;
			}
		}
		private void KillWaitForPlayersCoroutine() {
			if (_waitForPlayersCoroutine != null) {
				StopCoroutine (_waitForPlayersCoroutine);
				_waitForPlayersCoroutine = null;
			}
		}
		
		private void OnDestroy() {
			RemoveWaitForPlayersHandler();
			EvtBase<EvtDelegate<string>>.Unregister(Events.LOBBY_STATUS_CHANGED, OnLobbyStatusChanged);
			EvtBase<EvtDelegate>.Unregister("PhotonMultiplayerManager.PlayerConnected", RefreshLobby);
			EvtBase<EvtDelegate>.Unregister("PhotonMultiplayerManager.PlayerIsReady", ReadyStatusChanged);
			EvtBase<EvtDelegate<string>>.Unregister("PhotonMultiplayerManager.PlayerDisconnected", PlayerDisconnected);
			EvtBase<EvtDelegate<string, int>>.Unregister("PhotonMultiplayerManager.PlayerSendHisRank", OnPlayerRankInfoCome);
			EvtBase<EvtDelegate<string, string>>.Unregister("PhotonMultiplayerManager.PlayerSendHisCountryCdoe", OnPlayerCountryCodeCome);
			EvtBase<EvtDelegate<string, string, string, string, string>>.Unregister("PhotonMultiplayerManager.PlayerSendHisGear", OnNewGearInfoCome);
			EvtBase<EvtDelegate>.Unregister("PhotonMultiplayerManager.MasterClientSwitched", HostChanged);
		}

		private void AddWaitForPlayersHandler() {
			if (_waitForPlayersHandlerAdded) { return; }
			_waitForPlayersHandlerAdded = true;

			SceneManager.sceneLoaded += WaitForPlayers;
		}

		private void RemoveWaitForPlayersHandler() {
			if (!_waitForPlayersHandlerAdded) { return; }
			_waitForPlayersHandlerAdded = false;

			SceneManager.sceneLoaded -= WaitForPlayers;
		}

		/// <summary>
		/// Drops the same subscriptions as OnDestroy, but keeps the LOBBY_STATUS_CHANGED one;
		/// OnDestroy removes that as well.
		/// </summary>
		private void OnDisable() {
			RemoveWaitForPlayersHandler();
			EvtBase<EvtDelegate>.Unregister("PhotonMultiplayerManager.PlayerConnected", RefreshLobby);
			EvtBase<EvtDelegate>.Unregister("PhotonMultiplayerManager.PlayerIsReady", ReadyStatusChanged);
			EvtBase<EvtDelegate<string>>.Unregister("PhotonMultiplayerManager.PlayerDisconnected", PlayerDisconnected);
			EvtBase<EvtDelegate<string, int>>.Unregister("PhotonMultiplayerManager.PlayerSendHisRank", OnPlayerRankInfoCome);
			EvtBase<EvtDelegate<string, string>>.Unregister("PhotonMultiplayerManager.PlayerSendHisCountryCdoe", OnPlayerCountryCodeCome);
			EvtBase<EvtDelegate<string, string, string, string, string>>.Unregister("PhotonMultiplayerManager.PlayerSendHisGear", OnNewGearInfoCome);
			EvtBase<EvtDelegate>.Unregister("PhotonMultiplayerManager.MasterClientSwitched", HostChanged);
		}

		/// <summary>
		/// Online, sends a SetPlayerReady RPC with this player's UserId to all clients, this one
		/// included. In the offline editor test it goes straight to the countdown.
		/// </summary>
		private void SetPlayerReady() {
			if (!PvPSniperMission.OfflineTestInEditor) {
				Debug.LogFormat("===> Player set as ready: {0}", PhotonNetwork.player.UserId);
				pmm.view.RPC("SetPlayerReady", PhotonTargets.All, PhotonNetwork.player.UserId);
			} else {
				StartGame();
			}
		}

		/// <summary>
		/// Waits 3 seconds, marks this player ready and logs whom it waits for. It then redraws the
		/// ready view every 0.1 s until pmm.ArePlayersReady is true, and finally starts the game.
		/// </summary>
		private IEnumerator WaitForAllPlayers() {
			yield return new WaitForSeconds(3f);
			SetPlayerReady();
			var players = pmm.connectedPlayers.Values.ToArray();
			for (int idx = 0; idx < players.Length; ++idx) {
				var player = players[idx];
				Debug.Log("====> Waiting for: " + player.nickname);	
			}
			while (!pmm.ArePlayersReady()) {
				RefreshReadyView();
				yield return new WaitForSeconds(0.1f);
				
			}
			StartGame();
		}
		
		/// <summary>
		/// Called when WaitForTimeout expires. There are three cases: this client is alone, this
		/// client is master, or it is neither.
		/// </summary>
		private void Timeout() {
			Debug.LogError("===> Timeout!");
			
			_isWaitingForTimeout = true;
			
			if (PhotonNetwork.playerList.Length == 1) {
				OnePlayerLeftInGame();
			} else if (PhotonNetwork.isMasterClient) {
				Debug.Log("===> I'm master client");
				var connectedPlayers = pmm.connectedPlayers;
				// Unready players that are human; AI entries are not waited for here.
				var notReadyPlayers = connectedPlayers.Values.
					Where(arg => (!arg.isReady && !arg.isAI)).ToArray();
				if (notReadyPlayers.Length == 0) {
					Debug.Log("===> Each living player is ready");
					// Every human is ready, so only AI players can still be pending; they are set
					// ready when the manager says it is waiting for them.
					if (pmm.IsWaitingForAI()) {
						PvPSniperAIManager.Instance.SetAIPlayersReady();
					}
				} else {
					foreach (var player in notReadyPlayers) {
						Debug.Log("===> Disconnecting " + player.nickname);
						// The Photon player is found by nickname. The entry is then flagged AI and
						// disconnected, so RefreshReadyView shows it DISCONNECTED and GetNextHost
						// skips it.
						PhotonNetwork.CloseConnection(
							Array.Find(PhotonNetwork.otherPlayers, arg => arg.NickName == player.nickname));
						player.isAI = true;
						player.isDisconnected = true;
					}	
				}
			} else {
				// Only the client whose pmm.myID equals the chosen nickname makes itself master
				// client; the others just log.
				var nextHost = GetNextHost();
				Debug.Log("===> Trying to change host to " + nextHost);
				if (pmm.myID == nextHost) {
					PhotonNetwork.SetMasterClient(PhotonNetwork.player);
				}
			}
		}

		/// <summary>
		/// Picks the smallest nickname, in ordinal order, among ready non-AI players other than the
		/// current master. For example {"bob", "Alice", "carl"} gives "Alice", because uppercase
		/// sorts first. Returns an empty string when no one qualifies.
		/// </summary>
		private string GetNextHost() {
			var currentHost = PhotonNetwork.masterClient.NickName;
			var newHosts = pmm.connectedPlayers.Values.
				Where(cp => cp.isReady && !cp.isAI && cp.nickname != currentHost).
					Select(cp => cp.nickname).ToArray();
			if (newHosts.Length == 0) {
				return string.Empty;
			}
			Array.Sort(newHosts, StringComparer.Ordinal);
			if (newHosts == null) {
				return string.Empty;
			}
			return newHosts[0];
		}

		/// <summary>
		/// A new master restarts the timeout from its full length, and pending AI players are set
		/// ready.
		/// </summary>
		private void HostChanged() {
			KillWaitForTimeoutCroutine();
			_waitForTimeoutCroutine = StartCoroutine(WaitForTimeout());
			if (pmm.IsWaitingForAI()) {
				pmm.SetAllAIPlayersReady();
			}
		}

		private IEnumerator WaitForTimeout() {
			yield return new WaitForSeconds(TIMEOUT_TIME);
			Timeout();
		}

		/// <summary>
		/// Offline, the animation and the 3.5 s wait are skipped and the mission begins at once.
		/// </summary>
		private IEnumerator Countdown() {
			if (!PhotonMultiplayerManager.IsOffline) {
				_countdownAnimator.SetTrigger("Start");
				yield return new WaitForSeconds(COUNTDOWN_TIME - 0.5f);
			}
			PhotonMultiplayerManager.Instance.ChangeLobbyStatus(PhotonMultiplayerManager.LobbyState.PLAYING, "PLAYING");
			BeginMission();
		}

		/// <summary>
		/// Destroying the lobby object at the end also stops any coroutines still running on it.
		/// </summary>
		private void BeginMission() {
			Evt.Dispatch("CameraAnimations.DisableFinalKillCam");
			var mission = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission;
			Evt<string>.Dispatch("GameAnalytics.NewScreenShowed", mission.MissionName);
			EnemyCommandShowHideMovieStrips.ShowHideMovieStrips(false, 0.03f);
			UnityHelpers.MonoSingleton<PlayerManager>.instance.GoButtonClicked();
			// Seats not filled by room players, e.g. 4 required and 3 in the room gives 1.
			var numDummies = _requiredNumOfPlayers - PhotonNetwork.playerList.Length;
			_awaitingTime = (int)Time.realtimeSinceStartup - _awaitingTime;
			Evt<int, int>.Dispatch("GameAnalytics.PvPMissionStarted", numDummies, _awaitingTime);
			Destroy(gameObject);
		}
		/// <summary>
		/// Removes this object's AudioListener, stops both waits, redraws ready states, then runs
		/// Countdown.
		/// </summary>
		private void StartGame() {
			pmm.Log ("CountdownStarted");
			PhotonMultiplayerManager.Instance.ChangeLobbyStatus(PhotonMultiplayerManager.LobbyState.COUNTDOWN, "COUNTDOWN");
			Destroy(GetComponent<AudioListener>());
			KillWaitForPlayersCoroutine();
			KillWaitForTimeoutCroutine();
			RefreshReadyView();
			_countdownValue = COUNTDOWN_TIME;
			
			StartCoroutine(Countdown());
		}

		#endregion

		/// <summary>
		/// Fills slot i from the i-th dictionary entry and sets every slot to LOADING;
		/// RefreshReadyView later sets the real status. With no data yet, the label is left
		/// untouched.
		/// </summary>
		private void RefreshLobby() {
			var playersData = playerToInfo.Values.ToArray ();
			if (playersData.Length == 0) {
				return;
			}
			_numOfConnectedPlayers.text = string.Format("{0} / {1} {2}", playersData.Length,  _requiredNumOfPlayers, Localization.Get("players")).ToUpper();

			bool thisIsMe;
			for (int i = 0; i < playersData.Length; i++) {
				thisIsMe = playersData [i].playerName == PhotonNetwork.player.NickName;
				players [i].SetPlayer (playersData [i].playerName, MultiplayerLobbyEntry.PlayerConnectionStatus.LOADING, thisIsMe);

				// weapon info check and set up
				var weaponInfo = playersData [i].weaponInfo;
				if (weaponInfo != null) {
					players [i].SetPrimaryAndSeconadryWeapon (weaponInfo.primaryWeapon, weaponInfo.primarySkin, weaponInfo.secondaryWeapon, weaponInfo.secondarySkin);				
				}

				// rank info
				var rank = playersData [i].playerRank;
				if (rank != null) {
					players [i].SetRank (rank);
					// Lobby entry is reported to analytics once, the first time this player's own
					// rank is known.
					if (thisIsMe && !_lobbyEnteranceReportedToAnalytics) {
						Evt<string>.Dispatch ("GameAnalytics.PvPMissionLobbyEntered", rank.name);
						_lobbyEnteranceReportedToAnalytics = true;
					}
				}

				// country info
				if (!string.IsNullOrEmpty (playersData [i].countryISOCode)) {
					players [i].SetCountry (playersData [i].countryISOCode);
				}
			}
		}
		
		/// <summary>
		/// Matches connected players to slots by position. If slot i holds someone else, all slots
		/// are searched by name; if none matches, slot i is cleared. Slots past the connected count
		/// are reset, and null data changes nothing.
		/// </summary>
		private void RefreshReadyView() {
			var connectedPlayers = pmm.GetConnectedPlayersData ();
			if (connectedPlayers != null) {
				int i = 0;
				for (; i < players.Count; ++i) {
					if (i < connectedPlayers.Length) {
						MultiplayerLobbyEntry.PlayerConnectionStatus status;
						if (connectedPlayers[i].isReady && !connectedPlayers[i].isDisconnected) {
							status = MultiplayerLobbyEntry.PlayerConnectionStatus.READY;
						}
						else if (!connectedPlayers[i].isReady && !connectedPlayers[i].isDisconnected) {
							status = MultiplayerLobbyEntry.PlayerConnectionStatus.LOADING;
						}
						else {
							status = MultiplayerLobbyEntry.PlayerConnectionStatus.DISCONNECTED;
						}
						if (players[i].IsSet) {
							if (players[i].PlayerName == connectedPlayers[i].nickname) {
								players[i].SetPlayer(connectedPlayers[i].nickname, status,
									connectedPlayers[i].nickname == PhotonNetwork.player.NickName);
							}
							else {
								var lobbyEntry =
									players.FirstOrDefault(x => {
										return x.PlayerName == connectedPlayers[i].nickname;
									});

								if (lobbyEntry != null) {
									lobbyEntry.SetPlayer(connectedPlayers[i].nickname, status,
										connectedPlayers[i].nickname == PhotonNetwork.player.NickName);
								}
								else {
									DDebug.LogError("Player of name: " + connectedPlayers[i].nickname + " has not been found!", LogTags.pvp);
									players[i].ResetSlot();
								}
							}
						}
						else {
							players[i].SetPlayer(connectedPlayers[i].nickname, status,
								connectedPlayers[i].nickname == PhotonNetwork.player.NickName);
						}
					} else {
						players[i].ResetSlot();
					}
				}
				for (int i1 = players.Count; i1 < pmm.choosenMaxPlayers; ++i1) {
					players[i1].ResetSlot();
				}
			}
		}

		/// <summary>
		/// A timeout starts only if none is pending, so repeated ready events do not extend it;
		/// only HostChanged restarts it.
		/// </summary>
		private void ReadyStatusChanged() {
			if (_waitForTimeoutCroutine == null) {
				_waitForTimeoutCroutine = StartCoroutine (WaitForTimeout ());
			}
			
			RefreshLobby();
			RefreshReadyView();
		}

		private void PlayerDisconnected(string playerID) {
			// From LOCKED_FOR_AI on, the manager turns a leaving player into an AI, so the lobby
			// keeps its slot.
			if (pmm.currentGameState < PhotonMultiplayerManager.LobbyState.LOCKED_FOR_AI) {
				Debug.LogFormat ("=== Player {0} disconnected", playerID);
				// Removes the player's data and clears any slot showing that player, then
				// ReadyStatusChanged redraws both views.
				playerToInfo.Remove(playerID);
				for (int i = 0; i < players.Count; ++i) {
					if (players[i].GetPlayer() == playerID) {
						players[i].ResetSlot();
					}
				}
				ReadyStatusChanged();
			}
		}

		/// <summary>
		/// Stops both waits; if AI players are pending, they are set ready.
		/// </summary>
		private void OnePlayerLeftInGame() {
			KillWaitForPlayersCoroutine();
			KillWaitForTimeoutCroutine();

			if (pmm.IsWaitingForAI()) {
				PvPSniperAIManager.Instance.SetAIPlayersReady();
			}
		}

	}
}
