/*
 * Runs PvP matchmaking over Photon PUN. Connect builds a room ID from seat count and rank, joins a
 * random room or creates one, and tracks every seat in connectedPlayers, keyed by Photon UserId
 * for humans and by bot name for AI. When seats stay empty, a host timer closes the room and
 * broadcasts a bot list that each client turns into AI entries. Once real players plus bots fill
 * choosenMaxPlayers, the host calls the StartLevel RPC on all clients to load the mission.
 * Callbacks branch on currentGameState through ordered LobbyState comparisons, and UI learns of
 * changes through Evt dispatches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Gun.Map;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Gun.PvP
{
    /// <summary>
    /// Runtime singleton created by CreateSingleton, with its own PhotonView so the RPCs below can
    /// be sent and received.
    /// </summary>
    public class PhotonMultiplayerManager : Photon.PunBehaviour
    {

        public PhotonMultiplayerManager()
        {
        }

        /// <summary>
        /// Set once by CreateSingleton and never cleared.
        /// </summary>
        public static PhotonMultiplayerManager Instance { get; private set; }

        /// <summary>
        /// Awake and Connect use this value to choose between Photon offline mode with local fake
        /// players and the normal online connection.
        /// </summary>
        public static bool IsOffline
        {
            get { return false; }
        }

        /// <summary>
        /// The master client is the one that sends bot lists, starts the level and opens or closes
        /// the room.
        /// </summary>
        public static bool IsHost
        {
            get { return PhotonNetwork.isMasterClient; }
        }

        /// <summary>
        /// Counts only real Photon players in the current room; bots are counted separately in
        /// numOfAIPlayers.
        /// </summary>
        public static int NumOfConnectedPlayers
        {
            get { return PhotonNetwork.playerList.Length; }
        }
        /// <summary>
        /// Index into the PvP mission list; StartLevel receives it as levelNum.
        /// </summary>
        public int NextMap
        {
            get { return _nextMap; }
            set { _nextMap = value; }
        }

        #region Memeber Variables

        private const int MAX_POSSIBLE_AMOUNT_OF_PLAYERS = 4;
        /// <summary>
        /// Total seats, humans plus bots. It is part of the room ID, so players with different seat
        /// counts never meet.
        /// </summary>
        public int choosenMaxPlayers = MAX_POSSIBLE_AMOUNT_OF_PLAYERS;
        /// <summary>
        /// Recreated on every Connect by ResetVariables; Photon callbacks that arrive before that
        /// point would find it null.
        /// </summary>
        public Dictionary<string, Players> connectedPlayers;
        private int _nextMap;
        /// <summary>
        /// Guards AddAI so the host sends only one bot list per Connect.
        /// </summary>
        private bool _aiHasBeenAdded;
        /// <summary>
        /// Bots added on this client so far; it also serves as the index into the received names
        /// and scores arrays.
        /// </summary>
        private int _numOfAddedAI;
        /// <summary>
        /// Stays 0 while DelayedAddAI is running and is set only after its loop ends, so the seat
        /// check sees the bots all at once.
        /// </summary>
        public int numOfAIPlayers;
        /// <summary>
        /// Filled with the local UserId when the room is full and loading starts.
        /// </summary>
        public string myID = string.Empty;
        private bool _isConnecting;
        public PhotonView view;
        public LobbyState currentGameState;
        /// <summary>
        /// Coroutine handles are kept so each coroutine can be stopped before a new copy starts,
        /// leaving at most one of each.
        /// </summary>
        private Coroutine _checkInternetConnection;
        private Coroutine _waitAndAddAI;
        /// <summary>
        /// Text appended to the connection-lost popup. An empty value means the popups fall back to
        /// a default message or are not shown.
        /// </summary>
        private string _disconnectedReason = string.Empty;
        /// <summary>
        /// StartLevel assigns the first entry to the mission's CheckpointName.
        /// </summary>
        private readonly string[] CHECKPOINT_NAMES = { "PvPSniperMissionDeathmatchBehaviour.Activate" };

        /// <summary>
        /// Filled lazily on the first bot country pick, based on UserPreferences.UserCountry at
        /// that moment, and then reused.
        /// </summary>
        private List<string> _hatedCountries;
        #endregion

        /// <summary>
        /// Event names dispatched through Evt for lobby UI listeners.
        /// </summary>
        public struct Events
        {
            public const string PLAYER_CONNECTED = "PhotonMultiplayerManager.PlayerConnected";
            public const string PLAYER_DISCONNECTED = "PhotonMultiplayerManager.PlayerDisconnected";
            public const string LOBBY_STATUS_CHANGED = "PhotonMultiplayerManager.LobbyStatusChanged";
            public const string DISCONNECTED = "PhotonMultiplayerManager.Disconnected";
            public const string ALL_PLAYERS_ARE_READY = "PhotonMultiplayerManager.AllPlayersAreReady";
            public const string PLAYER_SEND_HIS_GEAR = "PhotonMultiplayerManager.PlayerSendHisGear";
            public const string PLAYER_SEND_HIS_RANK = "PhotonMultiplayerManager.PlayerSendHisRank";
            public const string PLAYER_SEND_HIS_COUNTRY_CODE = "PhotonMultiplayerManager.PlayerSendHisCountryCdoe";
            public const string PLAYER_IS_READY = "PhotonMultiplayerManager.PlayerIsReady";
            public const string MASTER_CLIENT_SWITCHED = "PhotonMultiplayerManager.MasterClientSwitched";
        }

        /// <summary>
        /// The declaration order matters: GreaterOrEqualState and LowerOrEqualState compare the
        /// enum's numeric values. For example, LowerOrEqualState(COUNTDOWN) is true in every state
        /// except PLAYING.
        /// </summary>
        public enum LobbyState
        {
            CONNECTING_TO_PHOTON,
            WAITING_FOR_PLAYERS,
            LOCKED_FOR_AI,
            LOADING,
            WAITING_FOR_PLAYERS_READY,
            COUNTDOWN,
            PLAYING
        }

        /// <summary>
        /// Per-seat data for a human or a bot. Weapon powers default to 100 until
        /// SetPlayerUsedWeapons overwrites them.
        /// </summary>
        public class Players
        {
            public string userID;
            public string nickname;
            public bool isReady;
            public bool isDisconnected;
            public bool isAI;
            /// <summary>
            /// Only bots get an index, their order in the bot list; humans keep -1.
            /// </summary>
            public int index = -1;
            public int PvpRankPoints;
            public string CountryISOCode = string.Empty;
            public string PrimaryWeaponKey = string.Empty;
            public int PrimaryWeaponPower = 100;
            public string PrimaryWeaponSkinKey = string.Empty;
            public string SecondaryWeaponKey = string.Empty;
            public int SecondaryWeaponPower = 100;
            public string SecondaryWeaponSkinKey = string.Empty;
        }

        /// <summary>
        /// Sets PUN globals before any connection: no automatic lobby join, no scene sync, and a
        /// DisconnectTimeout of 3000. It also subscribes to lobby map changes, which OnDestroy
        /// undoes.
        /// </summary>
        private void Awake()
        {
            Log("PMM_Awake");
            PhotonNetwork.autoJoinLobby = false;
            PhotonNetwork.automaticallySyncScene = false;
            // Photon's DisconnectTimeout is in milliseconds, so a silent peer counts as lost after
            // about three seconds.
            PhotonNetwork.networkingPeer.DisconnectTimeout = 3000;
            if (IsOffline)
            {
                PhotonNetwork.offlineMode = true;
                Connect();
            }
            EvtBase<EvtDelegate<int>>.Register("MultiplayerLobby.MAP_HAS_BEEN_CHANGED", MapHasBeenChanged);

        }

        private void Update()
        {
        }

        /// <summary>
        /// Unregisters the map listener and drops the Photon connection when this component goes
        /// away.
        /// </summary>
        private void OnDestroy()
        {
            Log("PMM_OnDestroy");
            EvtBase<EvtDelegate<int>>.Unregister("MultiplayerLobby.MAP_HAS_BEEN_CHANGED", MapHasBeenChanged);
            Disconnect();
        }

        /// <summary>
        /// Reset variables - local and global
        /// </summary>
        private void ResetVariables()
        {
            // Stops any earlier internet watcher so only one polls after the restart.
            if (_checkInternetConnection != null)
            {
                StopCoroutine(_checkInternetConnection);
            }
            SetDisconnectedReason(string.Empty);
            _checkInternetConnection = StartCoroutine(CheckInternetConnection());
            // A fresh dictionary discards seats from any previous match.
            connectedPlayers = new Dictionary<string, Players>();
            _isConnecting = true;
            _aiHasBeenAdded = false;
            _numOfAddedAI = 0;
            numOfAIPlayers = 0;
            if (_waitAndAddAI != null)
            {
                StopCoroutine(_waitAndAddAI);
            }
            // Moves the state back to the lowest value, so every state-range check in the
            // callbacks starts over.
            ChangeLobbyStatus(LobbyState.CONNECTING_TO_PHOTON, "CONNECTING TO SERVER");
        }

        /// <summary>
        /// Connect resets state, picks a random map, and starts the Photon connection using the
        /// rank-based room ID as the game version.
        /// </summary>
        public void Connect()
        {
            ResetVariables();
            if (!IsOffline)
            {
                // Unity's integer Random.Range excludes its upper bound, so with 5 PvP missions
                // this yields 0 to 4.
                NextMap = Random.Range(0, UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.GetNumOfPvPMissions());
            }
            else
            {
                NextMap = 0;
                AddOfflinePlayers();
            }
            if (PhotonNetwork.connected)
            {
                var myName = UnityEngine.Social.localUser.userName;
                PhotonNetwork.player.NickName = myName;
                // ResetVariables has just set _isConnecting to true, so this branch also calls
                // ConnectUsingSettings; the flag is cleared afterwards.
                if (_isConnecting)
                {
                    // PUN keeps players with different game version strings apart, so the room ID
                    // returned here decides who can be matched together.
                    PhotonNetwork.ConnectUsingSettings(GetRoomIDForCurrPlayer());
                }
                _isConnecting = false;
            }
            else
            {
                var myName = UnityEngine.Social.localUser.userName;
                PhotonNetwork.player.NickName = myName;
                PhotonNetwork.ConnectUsingSettings(GetRoomIDForCurrPlayer());
            }
        }

        /// <summary>
        /// Builds "BETA6_{seats}P_{rankPart}". With 4 seats, mode 3 and a rank named "Gold 2" above
        /// level 0, the result is "BETA6_4P_Gold". Mode 1, or any mode not handled below, gives
        /// "BETA6_4P_" with an empty rank part.
        /// </summary>
        string GetRoomIDForCurrPlayer()
        {
            string multiplayerRoomVersion = "BETA6";
            string roomID = string.Format("{0}_{1}P", multiplayerRoomVersion, choosenMaxPlayers);

            string rankRoomName = string.Empty;
            var myRankLevel = PvPRankManager.Instance.GetCurrentRankNum();

            // In mode 2, only rank level 0 gets its own room name; every higher level shares the
            // empty one.
            if (UserPreferences.PvpMatchmakingMode == 1)
            {
                rankRoomName = string.Empty;
            }
            else if (UserPreferences.PvpMatchmakingMode == 2)
            {
                rankRoomName = PvPRankManager.Instance.GetCurrentRankData().name;
                if (myRankLevel > 0)
                {
                    rankRoomName = string.Empty;
                }
            }
            else if (UserPreferences.PvpMatchmakingMode == 3)
            {
                // Mode 3 keeps the rank name up to its first space, so ranks sharing a first word
                // share a room. At level 0 the full name is kept.
                rankRoomName = PvPRankManager.Instance.GetCurrentRankData().name;
                if (myRankLevel > 0)
                {
                    int whiteSpaceIndex = rankRoomName.IndexOf(" ");
                    if (whiteSpaceIndex > -1)
                    {
                        rankRoomName = rankRoomName.Substring(0, whiteSpaceIndex);
                    }
                }
            }
            else if (UserPreferences.PvpMatchmakingMode == 4)
            {
                // In mode 4, levels above 4 all share the empty rank room, while levels 0 to 4 are
                // grouped by the first word of their rank name.
                if (myRankLevel > 4)
                {
                    rankRoomName = string.Empty;
                }
                else
                {
                    rankRoomName = PvPRankManager.Instance.GetCurrentRankData().name;
                    int whiteSpaceIndex = rankRoomName.IndexOf(" ");
                    if (whiteSpaceIndex > -1)
                    {
                        rankRoomName = rankRoomName.Substring(0, whiteSpaceIndex);
                    }
                }
            }

            roomID += "_" + rankRoomName;
            return roomID;
        }

        /// <summary>
        /// Cycles the seat count 2, 3, 4, 2. Starting from 4, the increment gives 5, which exceeds
        /// the maximum, so it wraps to 2.
        /// </summary>
        public void ChangeMaxNumOfPlayers()
        {
            if (++choosenMaxPlayers > MAX_POSSIBLE_AMOUNT_OF_PLAYERS)
            {
                choosenMaxPlayers = 2;
            }
        }

        public void Disconnect()
        {
            Log("PMM_Disconnect");
            PhotonNetwork.Disconnect();
        }

        /// <summary>
        /// Returns true when the dictionary is empty, because no entry can fail the check.
        /// </summary>
        public bool ArePlayersReady()
        {
            var allPlayersReady = true;
            foreach (Players player in connectedPlayers.Values)
            {
                if (player.isReady == false)
                {
                    allPlayersReady = false;
                    break;
                }
            }
            return allPlayersReady;
        }

        /// <summary>
        /// True while any bot seat has not reported ready.
        /// </summary>
        public bool IsWaitingForAI()
        {
            foreach (Players player in connectedPlayers.Values)
            {
                if (player.isAI && !player.isReady) return true;
            }
            return false;
        }

        public void SetAllAIPlayersReady()
        {
            // PhotonTargets.All includes the sender, so the local client marks its bots ready
            // through the same RPC.
            view.RPC("SetAllAIPlayersReadyRPC", PhotonTargets.All);
        }

        [PunRPC]
        public void SetAllAIPlayersReadyRPC()
        {
            foreach (Players player in connectedPlayers.Values)
            {
                if (player.isAI && !player.isReady) player.isReady = true;
            }
            Evt.Dispatch(Events.PLAYER_IS_READY);
        }

        /// <summary>
        /// Only the host generates bots. It produces choosenMaxPlayers names and scores, which is
        /// more than the empty seats; each receiver's DelayedAddAI takes only as many as it needs.
        /// </summary>
        public void AddAI()
        {
            Log("AddAI");
            if (IsHost)
            {
                if (!_aiHasBeenAdded)
                {
                    _aiHasBeenAdded = true;
                    var names = new string[choosenMaxPlayers];
                    var scores = new int[choosenMaxPlayers];
                    for (var i = 0; i < choosenMaxPlayers; i++)
                    {
                        names[i] = EnemyNameRandomizer.NextRandomPvpName;
                        scores[i] = GetBotRankPointsForCurrPlayer();
                    }

                    Log("AIHasBeenSend");
                    // AllBuffered sends the list to every client, the host included, and keeps it
                    // for players who join later.
                    view.RPC("SetAIPlayers", PhotonTargets.AllBuffered, names, scores);
                }
            }
        }

        [PunRPC]
        public void SetAIPlayers(string[] names, int[] scores)
        {
            StartCoroutine(DelayedAddAI(names, scores));
        }

        /// <summary>
        /// Adds bots one at a time, 1 to 2.5 seconds apart, until bots plus real players reach
        /// choosenMaxPlayers. With 4 seats and 1 human, it adds names[0] to names[2]. Each bot
        /// calls OnPhotonPlayerConnected, which sees 1 + 0 and restarts the bot timer. The final
        /// call after the loop sees 1 + 3 = 4 and starts loading.
        /// </summary>
        IEnumerator DelayedAddAI(string[] names, int[] scores)
        {
            while (_numOfAddedAI < choosenMaxPlayers - NumOfConnectedPlayers)
            {
                // Stops early if the received list runs out of names.
                if (names.Length <= _numOfAddedAI)
                {
                    break;
                }
                Log("AddingAIPlayer");
                var botName = names[_numOfAddedAI];
                // Dictionary.Add throws if a bot name equals an existing key, which would end this
                // coroutine.
                connectedPlayers.Add(botName.ToString(), new Players { userID = botName, nickname = botName, index = _numOfAddedAI, isAI = true });
                SetPlayerRank(botName, scores[_numOfAddedAI]);
                var botCountryCode = GetBotCountryForCurrPlayer();
                SetCountryCode(botName, botCountryCode);
                WeaponItem botPrimaryGear = GetBotPrimaryWeaponForCurrPlayer();
                // The +1 makes MaxWeaponPower reachable, because integer Random.Range excludes its
                // upper bound.
                int botPrimaryPower = Random.Range(botPrimaryGear.weaponBasePower, botPrimaryGear.MaxWeaponPower + 1);
                WeaponItem botSecondaryGear = GetBotSecondaryWeaponForCurrPlayer();
                int botSecondaryPower = Random.Range(botSecondaryGear.weaponBasePower, botSecondaryGear.MaxWeaponPower + 1);
                SetPlayerUsedWeapons(botName, botPrimaryGear.itemKey, botPrimaryPower, botPrimaryGear.GetRandomSkin(botCountryCode).uniqueKey, botSecondaryGear.itemKey, botSecondaryPower, botSecondaryGear.GetRandomSkin(botCountryCode).uniqueKey);
                // Passes the local player only to re-run the seat check; that player is already in
                // the dictionary, so no entry is added.
                OnPhotonPlayerConnected(PhotonNetwork.player);
                _numOfAddedAI++;
                Log("AIHasBeenAdded");
                yield return new WaitForSeconds(Random.Range(1.0f, 2.5f));
            }

            // Publishes the bot count only now, so the final seat check below counts all bots
            // together.
            numOfAIPlayers = _numOfAddedAI;
            OnPhotonPlayerConnected(PhotonNetwork.player);
            yield return null;
        }

        [PunRPC]
        public void SetPlayerReady(string playerID)
        {
            Log("SetPlayerReady");

            if (connectedPlayers == null)
            {
                Debug.LogError("===> Connected players are null!!!!");
            }

            Players player = null;
            if (connectedPlayers != null)
            {
                connectedPlayers.TryGetValue(playerID, out player);
            }
            if (player == null)
            {
                Debug.LogErrorFormat("Player {0} was not found in connectedPlayers.", playerID);
                return;
            }
            player.isReady = true;
            Evt.Dispatch(Events.PLAYER_IS_READY);
        }

        [PunRPC]
        public void SetAIPlayerReady(string playerID, string playerName)
        {
            Log("PMM_Setting_AI_player_ready");
            Debug.Log("== AI is ready: " + playerID);
            connectedPlayers[playerID].isReady = true;
            connectedPlayers[playerID].nickname = playerName;
            Evt.Dispatch(Events.PLAYER_IS_READY);
        }

        [PunRPC]
        public void SetPlayerUsedWeapons(string playerID, string primaryWeapon, int primaryWeaponPower, string primarySkin, string secondaryWeapon, int secondaryWeaponPower, string secondarySkin)
        {
            if (!connectedPlayers.ContainsKey(playerID))
            {
                connectedPlayers.Add(playerID, new Players());
            }
            connectedPlayers[playerID].PrimaryWeaponKey = primaryWeapon;
            connectedPlayers[playerID].PrimaryWeaponPower = primaryWeaponPower;
            connectedPlayers[playerID].PrimaryWeaponSkinKey = primarySkin;
            connectedPlayers[playerID].SecondaryWeaponKey = secondaryWeapon;
            connectedPlayers[playerID].SecondaryWeaponPower = secondaryWeaponPower;
            connectedPlayers[playerID].SecondaryWeaponSkinKey = secondarySkin;
            Evt<string, string, string, string, string>.Dispatch(Events.PLAYER_SEND_HIS_GEAR, playerID, primaryWeapon, primarySkin, secondaryWeapon, secondarySkin);
        }

        [PunRPC]
        public void SetPlayerRank(string playerID, int currentPoints)
        {
            if (!connectedPlayers.ContainsKey(playerID))
            {
                connectedPlayers.Add(playerID, new Players());
            }
            connectedPlayers[playerID].PvpRankPoints = currentPoints;
            Evt<string, int>.Dispatch(Events.PLAYER_SEND_HIS_RANK, playerID, currentPoints);
        }


        [PunRPC]
        public void SetCountryCode(string playerID, string countryISOCode)
        {
            if (!connectedPlayers.ContainsKey(playerID))
            {
                connectedPlayers.Add(playerID, new Players());
            }
            connectedPlayers[playerID].CountryISOCode = countryISOCode;
            Evt<string, string>.Dispatch(Events.PLAYER_SEND_HIS_COUNTRY_CODE, playerID, countryISOCode);
        }

        #region Photon functions

        /// <summary>
        /// Joins any room with the same custom property and seat count. If none exists,
        /// OnPhotonRandomJoinFailed creates one.
        /// </summary>
        public override void OnConnectedToMaster()
        {
            Log("PMM_ConnectedToMaster");
            Evt<string>.Dispatch("LobbyStatusChanged", "SEARCHING ROOM");
            PhotonNetwork.JoinRandomRoom(CreateRoomProperties(), (byte)choosenMaxPlayers);
        }

        /// <summary>
        /// The state range covers everything except PLAYING. A connection failure before the match
        /// removes the lobby and shows the cause name in the popup.
        /// </summary>
        public override void OnConnectionFail(DisconnectCause cause)
        {
            base.OnConnectionFail(cause);
            if (LowerOrEqualState(LobbyState.COUNTDOWN))
            {
                var multiplayerLobby = FindObjectOfType<MultiplayerLobby>();
                if (multiplayerLobby != null)
                {
                    Destroy(multiplayerLobby.gameObject);
                }
                DisplayConnectionLostPopup(cause.ToString().ToUpper());
            }
        }

        /// <summary>
        /// Before PLAYING, leaving the room counts as a failure and shows the popup. The state is
        /// then set to PLAYING so the later failure callbacks, which check COUNTDOWN or lower, do
        /// not show a second popup.
        /// </summary>
        public override void OnLeftRoom()
        {
            base.OnLeftRoom();
            if (!IsInState(LobbyState.PLAYING)) // Only when disconnected from room
            {
                var multiplayerLobby = FindObjectOfType<MultiplayerLobby>();
                if (multiplayerLobby != null)
                {
                    Destroy(multiplayerLobby.gameObject);
                }

                Debug.LogFormat("===> OnLeftRoom");
                // With no stored reason, the localized "loadingtimetoolong" text is shown; the
                // reason is cleared once used.
                var messageToPlayer = (_disconnectedReason == string.Empty) ? Localization.Get("loadingtimetoolong") : _disconnectedReason.ToUpper();
                _disconnectedReason = string.Empty;
                DisplayConnectionLostPopup(messageToPlayer);
                currentGameState = LobbyState.PLAYING;
            }
            // Leaving a room always ends the whole Photon connection.
            PhotonNetwork.Disconnect();
        }

        public override void OnFailedToConnectToPhoton(DisconnectCause cause)
        {
            base.OnFailedToConnectToPhoton(cause);
            if (LowerOrEqualState(LobbyState.COUNTDOWN))
            {
                var multiplayerLobby = FindObjectOfType<MultiplayerLobby>();
                if (multiplayerLobby != null)
                {
                    Destroy(multiplayerLobby.gameObject);
                }
                DisplayConnectionLostPopup(cause.ToString().ToUpper());
            }
        }

        /// <summary>
        /// Creates a new room with a server-assigned name (null) and the same options as the
        /// random-join fallback below.
        /// </summary>
        public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
            Log("CreatingRoom");

            var roomOptions = new RoomOptions();
            roomOptions.MaxPlayers = (byte)choosenMaxPlayers;
            roomOptions.CustomRoomProperties = CreateRoomProperties();
            roomOptions.CustomRoomPropertiesForLobby = CreateRoomPropertiesForLobby();
            roomOptions.PlayerTtl = 0; // Sets timeToKeepAfterDisconnect = 0
            // PublishUserId makes other players' UserId visible, which connectedPlayers needs
            // because it is keyed by UserId.
            roomOptions.PublishUserId = true;

            PhotonNetwork.CreateRoom(null, roomOptions, null);
        }
        public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
        {
            Log("CreatingRoom");

            var roomOptions = new RoomOptions();
            roomOptions.MaxPlayers = (byte)choosenMaxPlayers;
            roomOptions.CustomRoomProperties = CreateRoomProperties();
            roomOptions.CustomRoomPropertiesForLobby = CreateRoomPropertiesForLobby();
            roomOptions.PlayerTtl = 0; // Sets timeToKeepAfterDisconnect = 0
            roomOptions.PublishUserId = true;

            PhotonNetwork.CreateRoom(null, roomOptions, null);
        }

        /// <summary>
        /// Copies the room's player list into connectedPlayers, updating existing entries in place
        /// so stored gear, rank and country are kept. It then broadcasts the local player's own
        /// data as buffered RPCs.
        /// </summary>
        public override void OnJoinedRoom()
        {
            Log("OnJoinedRoom");

            ChangeLobbyStatus(LobbyState.WAITING_FOR_PLAYERS, "WAITING FOR PLAYERS");

            foreach (var player in PhotonNetwork.playerList)
            {
                if (!connectedPlayers.ContainsKey(player.UserId))
                {
                    connectedPlayers.Add(player.UserId, new Players { isReady = false, userID = player.UserId, nickname = player.NickName, isAI = false, isDisconnected = false });
                }
                else
                {
                    connectedPlayers[player.UserId].userID = player.UserId;
                    connectedPlayers[player.UserId].nickname = player.NickName;
                    connectedPlayers[player.UserId].isAI = false;
                    connectedPlayers[player.UserId].isDisconnected = false;
                }
            }

            SendCurrentGear();
            SendCurrentRank();
            SendCountryCode();
            Evt.Dispatch(Events.PLAYER_CONNECTED);
        }

        /// <summary>
        /// Runs for real joins and also locally from DelayedAddAI. Whenever humans plus bots
        /// exactly equal choosenMaxPlayers, the room is closed and loading starts; otherwise the
        /// bot timer restarts from zero.
        /// </summary>
        public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
        {
            base.OnPhotonPlayerConnected(newPlayer);
            if (!connectedPlayers.ContainsKey(newPlayer.UserId))
            {
                connectedPlayers.Add(newPlayer.UserId, new Players { userID = newPlayer.UserId, nickname = newPlayer.NickName });
            }
            Debug.Log("==> Player connected: " + newPlayer.NickName);
            Evt.Dispatch(Events.PLAYER_CONNECTED);
            Debug.Log("==> Coroutine stopped");
            if (_waitAndAddAI != null)
            {
                StopCoroutine(_waitAndAddAI);
            }
            // With 3 seats, 2 humans and 1 bot, 2 + 1 == 3 starts loading. Because the test is
            // equality, a total above the seat count does not start the match.
            if (NumOfConnectedPlayers + numOfAIPlayers == choosenMaxPlayers)
            {
                Log("Starting_{0}P_{1}AI", NumOfConnectedPlayers, numOfAIPlayers);
                ChangeLobbyStatus(LobbyState.LOADING, "LOADING WILL START SOON");
                CloseRoom();
                AssignConnectedPlayers();
                myID = PhotonNetwork.player.UserId;
                if (IsHost)
                {
                    // Only the host starts the level, one second later, and the RPC also runs on
                    // the host itself.
                    UnityHelpers.Delayed.Call(1f, () =>
                    {
                        view.RPC("StartLevel", PhotonTargets.All, NextMap);
                    });
                }
            }
            else
            {
                ChangeLobbyStatus(LobbyState.WAITING_FOR_PLAYERS, "WAITING FOR PLAYERS");
                Debug.Log("Coroutine started");
                if (_waitAndAddAI != null)
                {
                    StopCoroutine(_waitAndAddAI);
                }
                _waitAndAddAI = StartCoroutine(WaitAndAddAI());
            }
        }

        /// <summary>
        /// Only reports a host change between loading and the match start.
        /// </summary>
        public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
        {
            base.OnMasterClientSwitched(newMasterClient);
            if (GreaterOrEqualState(LobbyState.LOADING) && !IsInState(LobbyState.PLAYING))
            {
                Debug.Log("===> Master client switched to " + newMasterClient.NickName);
                Evt.Dispatch(Events.MASTER_CLIENT_SWITCHED);
            }
        }

        [PunRPC]
        void StartLevel(int levelNum)
        {
            Log("Starting loading");
            ChangeLobbyStatus(LobbyState.LOADING, "LOADING");
            if (_waitAndAddAI != null)
            {
                StopCoroutine(_waitAndAddAI);
            }
            ChallengeMission pvPmissionPayload = UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.GetPvPSniperChallengeMission(levelNum);
            pvPmissionPayload.CheckpointName = CHECKPOINT_NAMES[0];

            MissionView.PlayMission(pvPmissionPayload, pvPmissionPayload.missionSet, false, true);
        }

        #endregion
        #region Playe rpc and send

        /// <summary>
        /// Offline seats are keyed "playerID0" and then "1" up to choosenMaxPlayers minus 1.
        /// </summary>
        void AddOfflinePlayers()
        {
            connectedPlayers.Add("playerID0", new Players { nickname = "playerID0" });
            for (int i = 1; i < choosenMaxPlayers; i++)
            {
                connectedPlayers.Add(i.ToString(), new Players { nickname = i.ToString() });

            }
        }

        void AssignConnectedPlayers()
        {
        }

        /// <summary>
        /// Reads the equipped weapons and skins and sends them as a buffered RPC to everyone, so
        /// players who join later also receive them.
        /// </summary>
        void SendCurrentGear()
        {
            Debug.Log("Sending current gear");
            WeaponItem secondaryWeapon = EquipmentManager.Instance.GetSecondaryWeapon();
            WeaponSkin secondarySkin = PersistentDataAccessors.GetEquippedSkinItem(secondaryWeapon);
            WeaponItem primaryWeapon = EquipmentManager.Instance.GetPrimaryWeapon();
            WeaponSkin primarySkin = PersistentDataAccessors.GetEquippedSkinItem(primaryWeapon);
            
            view.RPC("SetPlayerUsedWeapons", PhotonTargets.AllBuffered, PhotonNetwork.player.UserId, secondaryWeapon.itemKey, secondaryWeapon.WeaponPower, secondarySkin.uniqueKey, primaryWeapon.itemKey, primaryWeapon.WeaponPower, primarySkin.uniqueKey);
        }

        /// <summary>
        /// Buffered so later joiners also receive this player's PvP score.
        /// </summary>
        void SendCurrentRank()
        {
            view.RPC("SetPlayerRank", PhotonTargets.AllBuffered, PhotonNetwork.player.UserId, UserPreferences.PvPScore);
        }

        /// <summary>
        /// Sends UserPreferences.UserCountry, buffered like the gear and rank.
        /// </summary>
        void SendCountryCode()
        {
            view.RPC("SetCountryCode", PhotonTargets.AllBuffered, PhotonNetwork.player.UserId, UserPreferences.UserCountry);
        }

        #endregion


        #region Player disconnected functions

        /// <summary>
        /// The host drops the leaver's connection first. From LOCKED_FOR_AI until PLAYING, the seat
        /// is kept and turned into a bot, and the room's MaxPlayers shrinks to the remaining
        /// humans. In earlier states the entry is removed and the host reopens the room.
        /// </summary>
        public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            if (IsHost)
            {
                PhotonNetwork.CloseConnection(otherPlayer);
            }

            Debug.LogFormat("===> Player {0} disconnected!", otherPlayer.NickName);

            Log("PDisconnectedIn_{0}", currentGameState.ToString());

            if (GreaterOrEqualState(LobbyState.LOCKED_FOR_AI) && !IsInState(LobbyState.PLAYING))
            {

                Log("PDisconnected:AfterLockedForAIAndBeforePlaying");
                if (connectedPlayers != null)
                {
                    Players disconnectedPlayer;
                    if (connectedPlayers.TryGetValue(otherPlayer.UserId, out disconnectedPlayer))
                    {
                        // Keeping the entry as AI lets the match still fill every seat after a
                        // human leaves during loading.
                        disconnectedPlayer.isAI = true;
                        disconnectedPlayer.isDisconnected = false;
                    }

                    foreach (Players player in connectedPlayers.Values)
                    {
                        Debug.LogFormat("===> Player {0} is present", player.nickname);
                    }
                }
                PhotonNetwork.room.MaxPlayers = NumOfConnectedPlayers;
            }
            else if (!IsInState(LobbyState.PLAYING))
            {
                connectedPlayers.Remove(otherPlayer.UserId);

                Log("PDisconnectedInLobby");

                if (IsHost)
                {
                    OpenRoom();
                    if (_waitAndAddAI != null)
                    {
                        StopCoroutine(_waitAndAddAI);
                    }
                    _waitAndAddAI = StartCoroutine(WaitAndAddAI());
                }
            }

            Evt<string>.Dispatch(Events.PLAYER_DISCONNECTED, otherPlayer.UserId);

            // The timer started here replaces any timer started above, because the old handle is
            // stopped first.
            if (IsHost && LowerOrEqualState(LobbyState.WAITING_FOR_PLAYERS))
            {
                Log("PDisconnectedInLobbyW");
                OpenRoom();
                if (_waitAndAddAI != null)
                {
                    StopCoroutine(_waitAndAddAI);
                }
                _waitAndAddAI = StartCoroutine(WaitAndAddAI());
            }

            // During a match, the host keeps the room closed so nobody can join in the leaver's
            // place.
            if (IsHost && IsInState(LobbyState.PLAYING))
            {
                CloseRoom();
            }
        }
        #endregion

        /// <summary>
        /// Shows a popup only when a reason was stored, such as the one set by OnApplicationPause.
        /// The state then falls back to CONNECTING_TO_PHOTON.
        /// </summary>
        public override void OnDisconnectedFromPhoton()
        {
            Log("DisconnectedFromPhoton");
            if (LowerOrEqualState(LobbyState.COUNTDOWN) && _disconnectedReason != string.Empty)
            {
                DisplayConnectionLostPopup(_disconnectedReason);
            }
            if (_waitAndAddAI != null)
            {
                StopCoroutine(_waitAndAddAI);
            }
            currentGameState = LobbyState.CONNECTING_TO_PHOTON;
        }

        /// <summary>
        /// The popup is loaded through a callback. An empty addictionalInfo omits the error-code
        /// line, and confirming returns to the main menu with "worldView".
        /// </summary>
        private void DisplayConnectionLostPopup(string addictionalInfo = "")
        {
            Log("LostConnectionDue_" + addictionalInfo);
            PopupLoader.PopupDelegate<ConfirmMonit> popupCallback = confirmMonit =>
            {
                var connection_lost_msg = Localization.Get("internetconnectionhasbeenlost");
                connection_lost_msg += (addictionalInfo == string.Empty) ? string.Empty : Environment.NewLine + Localization.Get("errorcode").ToUpper() + ": " + addictionalInfo;
                confirmMonit.Show(Localization.Get("downloadnointernetheader"), connection_lost_msg, false);
                confirmMonit.onConfirmClick = go =>
                {
                    SceneLoader.Instance.LoadMainMenu("worldView");
                };
            };

            // Show popup to the user
            PopupLoader.Instance.GetPopup<ConfirmMonit>(popupCallback);
        }

        /// <summary>
        /// The creator is the master client. It adds itself, sends its gear, starts the bot timer,
        /// and broadcasts the map as a buffered RPC so joiners use the host's map.
        /// </summary>
        public override void OnCreatedRoom()
        {
            base.OnCreatedRoom();
            Evt<string[]>.Dispatch(Events.PLAYER_CONNECTED, new[] { PhotonNetwork.playerName });
            // Dictionary.Add throws if this UserId already has an entry.
            connectedPlayers.Add(PhotonNetwork.player.UserId, new Players { isReady = false, userID = PhotonNetwork.player.UserId, nickname = PhotonNetwork.player.NickName, isAI = false, isDisconnected = false });
            Log("OnCreatedRoom");
            SendCurrentGear();

            _waitAndAddAI = StartCoroutine(WaitAndAddAI());
            ChangeLobbyStatus(LobbyState.WAITING_FOR_PLAYERS, "WAITING FOR PLAYERS");
            if (IsHost)
            {
                SendChoosenMap();
            }
        }

        void CloseRoom()
        {
            // Shrinking MaxPlayers to the current human count, and hiding and closing the room,
            // stops matchmaking from placing anyone else in it.
            PhotonNetwork.room.MaxPlayers = NumOfConnectedPlayers;
            PhotonNetwork.room.IsVisible = false;
            PhotonNetwork.room.IsOpen = false;
        }

        void OpenRoom()
        {
            // Restores full capacity and visibility so random joins can find the room again.
            PhotonNetwork.room.MaxPlayers = choosenMaxPlayers;
            PhotonNetwork.room.IsVisible = true;
            PhotonNetwork.room.IsOpen = true;
        }

        /// <summary>
        /// This coroutine waits predefined seconds to check if players are in game.
        /// If not it has to add AI to game.
        /// </summary>
        /// <returns></returns>
        IEnumerator WaitAndAddAI()
        {
            Debug.Log("====> Wait and add AI corutine working. State 1: waiting time");
            // Each pass waits BotsJoinDelay minus one second, then one more second after locking,
            // so with a delay of 10 bots are requested after about 10 seconds. Non-host clients
            // also run the loop, but AddAI ignores them.
            while (NumOfConnectedPlayers < PhotonNetwork.room.MaxPlayers)
            {
                yield return new WaitForSeconds(UserPreferences.BotsJoinDelay - 1);
                // Once bots exist or the state is past LOCKED_FOR_AI, the timer simply ends.
                if (!_aiHasBeenAdded && LowerOrEqualState(LobbyState.LOCKED_FOR_AI))
                {
                    if (NumOfConnectedPlayers < PhotonNetwork.room.MaxPlayers && PhotonMultiplayerManager.IsHost)
                    {
                        Log("ClosingRoomForAI");
                        ChangeLobbyStatus(LobbyState.LOCKED_FOR_AI, "WAITING FOR PLAYERS");
                        CloseRoom();
                    }
                    yield return new WaitForSeconds(1.0f);
                    // This compares against choosenMaxPlayers because CloseRoom has just lowered
                    // the room's MaxPlayers to the human count.
                    if (NumOfConnectedPlayers < choosenMaxPlayers)
                    {
                        StopCoroutine(_waitAndAddAI);
                        Debug.Log("===> WaitAndAddAI coroutine stopped - Adding AI");
                        AddAI();
                    }
                }
                else
                {
                    yield break;
                }
            }
        }

        /// <summary>
        /// Returns public enmemey of players witch are connected now.
        /// </summary>
        /// <returns></returns>
        public Players[] GetConnectedPlayersData()
        {
            return connectedPlayers.Values.ToArray();
        }

        /// <summary>
        /// Returns 0 for an unknown ID.
        /// </summary>
        public int GetPlayerPvpRankPoints(string playerID)
        {
            if (connectedPlayers.ContainsKey(playerID)) return connectedPlayers[playerID].PvpRankPoints;
            return 0;
        }

        [PunRPC]
        void SetNextMap(int nextMap)
        {
            NextMap = nextMap;
            Evt<int>.Dispatch("MultiplayerLobby.SHOW_NEXT_MAP", NextMap);
        }

        /// <summary>
        /// Sends only to other clients, buffered for later joiners; the local NextMap is not
        /// changed here.
        /// </summary>
        void MapHasBeenChanged(int nextMap)
        {
            view.RPC("SetNextMap", PhotonTargets.OthersBuffered, nextMap);
        }

        #region Activity functions
        /// <summary>
        /// Pausing the app ends the session. The stored reason lets OnDisconnectedFromPhoton show
        /// it, and an open lobby is removed before returning to the "sniperPvP" menu.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                Log("OnApplicationPause");
                SetDisconnectedReason("App lost focus");
                PhotonNetwork.Disconnect();
                MultiplayerLobby loby = FindObjectOfType<MultiplayerLobby>();
                if (loby != null)
                {
                    Destroy(loby.gameObject);
                    SceneLoader.Instance.LoadMainMenu("sniperPvP");
                }
            }
        }

        #endregion

        #region AI stuff
        /// <summary>
        /// AIs rank is x. x = players rank + or - 300 points.
        /// </summary>
        /// <returns></returns>
        int GetBotRankPointsForCurrPlayer()
        {
            // Integer Random.Range(-300, 300) gives -300 to 299. For example, a score of 100 with
            // a roll of -250 gives -150, which the clamp raises to 0.
            return Mathf.Clamp(UserPreferences.PvPScore + Random.Range(-300, 300), 0, int.MaxValue);
        }

        string GetBotCountryForCurrPlayer()
        {
            if (_hatedCountries == null)
            {
                _hatedCountries = CountryCodesAndLanguages.GetCountriesHatedBy(UserPreferences.UserCountry);
            }

            // The chance grows with the list size: 4 countries give 2/3, and 9 or more give at
            // least 1.0, capped at 0.9. An empty list gives 0, so the indexed pick below is never
            // attempted.
            float chanceToChooseHatedCountry = Mathf.Sqrt(_hatedCountries.Count) / 3;
            if (chanceToChooseHatedCountry > 0.9f) { chanceToChooseHatedCountry = 0.9f; }

            if (Random.value < chanceToChooseHatedCountry)
            {
                return _hatedCountries[Random.Range(0, _hatedCountries.Count)];
            }
            else
            {
                return CountryCodesAndLanguages.GetRandomCountryISOCode();
            }
        }

        WeaponItem GetBotPrimaryWeaponForCurrPlayer()
        {
            // Picks from the allowed primary weapon keys through EquipmentManager.
            return EquipmentManager.Instance.GetRandomWeapon(PvPConstants.AI.BOTS_ALLOWED_PRIMARY_WEAPONS.ToList());
        }

        WeaponItem GetBotSecondaryWeaponForCurrPlayer()
        {
            // Picks from the allowed secondary weapon keys through EquipmentManager.
            return EquipmentManager.Instance.GetRandomWeapon(PvPConstants.AI.BOTS_ALLOWED_SECONDARY_WEAPONS.ToList());
        }

        #endregion

        #region memebers here

        /// <summary>
        /// Unity calls this once at startup, so the manager exists before any scene code uses
        /// Instance.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void CreateSingleton()
        {
            if (Instance == null)
            {
                var go = new GameObject("PhotonMultiplayerManager");
                Instance = go.AddComponent<PhotonMultiplayerManager>();

                // WORKAROUND: Lets create PhotonView manually. This is needed when we change scene and we are in photon room.
                Instance.view = Instance.gameObject.AddComponent<PhotonView>();
                // Gives the manually added PhotonView a view ID, and DontDestroyOnLoad keeps it
                // across scene loads, so RPCs sent through view keep working after the mission
                // scene loads.
                Instance.view.viewID = 1; // Needed for photon, otherwise it will complain log about forgotten function it trieds to call but it can't.

                DontDestroyOnLoad(go);
                Instance.Initialize();
            }
        }

        /// <summary>
        /// Keeps the screen awake and lets the app keep running while unfocused.
        /// </summary>
        private void Initialize()
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            Application.runInBackground = true;
        }

        /// <summary>
        /// Every room gets the same "choosenMapp" value of 1, so this property filter in
        /// JoinRandomRoom matches every room.
        /// </summary>
        Hashtable CreateRoomProperties()
        {
            Hashtable customRoomProperties = new Hashtable();
            //custom proprieties
            customRoomProperties.Add("choosenMapp", 1);
            return customRoomProperties;
        }

        /// <summary>
        /// Lists the properties exposed to the lobby for matchmaking filters; the name must match
        /// the key in CreateRoomProperties.
        /// </summary>
        string[] CreateRoomPropertiesForLobby()
        {
            // all proprieties that we want to send to master server that we can match on
            string[] roomPropertiesForLobby = new string[] { "choosenMapp" };
            return roomPropertiesForLobby;
        }

        /// <summary>
        /// Polls reachability once per second. On loss it shows the popup, stops itself and the bot
        /// timer, and does not restart until the next Connect.
        /// </summary>
        IEnumerator CheckInternetConnection()
        {
            while (true)
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    Debug.LogFormat("===> Internet has been lost!!! ");
                    DisplayConnectionLostPopup();
                    StopCoroutine(_checkInternetConnection);
                    if (_waitAndAddAI != null)
                    {
                        StopCoroutine(_waitAndAddAI);
                    }
                    yield break;
                }
                else
                {
                    yield return new WaitForSeconds(1);
                }
            }
        }

        public void SetDisconnectedReason(string reason)
        {
            _disconnectedReason = reason;
        }

        /// <summary>
        /// Dispatches the literal "LobbyStatusChanged" name rather than
        /// Events.LOBBY_STATUS_CHANGED, so listeners must register that string.
        /// </summary>
        public void ChangeLobbyStatus(LobbyState state, string message)
        {
            Debug.LogFormat("===> New game state: {0}", message);
            Evt<string>.Dispatch("LobbyStatusChanged", message);
            currentGameState = state;
        }

        bool IsInState(LobbyState state)
        {
            Debug.LogFormat("Comparing current state {0} == {1}", currentGameState, state);
            return currentGameState == state;
        }

        /// <summary>
        /// Relies on LobbyState declaration order.
        /// </summary>
        bool GreaterOrEqualState(LobbyState state)
        {
            Debug.LogFormat("Comparing current state {0} >= {1}", currentGameState, state);
            return currentGameState >= state;
        }

        /// <summary>
        /// Relies on LobbyState declaration order; with COUNTDOWN as the argument, it is true for
        /// every state but PLAYING.
        /// </summary>
        bool LowerOrEqualState(LobbyState state)
        {
            Debug.LogFormat("Comparing current state {0} <= {1}", currentGameState, state);
            return currentGameState <= state;
        }

        private void SendChoosenMap()
        {
            // AllBuffered updates the host too and replays to clients that join later.
            view.RPC("SetNextMap", PhotonTargets.AllBuffered, NextMap);
        }

        /// <summary>
        /// msg is used as a format string, so literal braces in it would break string.Format. The
        /// text goes both to Breadcrumbs and to the Unity log.
        /// </summary>
        public void Log(string msg, params object[] par)
        {
            Breadcrumbs.Leave(string.Format(msg, par));
            Debug.LogFormat("===> " + msg, par);
        }
        #endregion
    }
}
