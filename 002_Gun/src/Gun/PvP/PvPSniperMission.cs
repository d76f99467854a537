/*
 * Runs the shared core of a networked PvP sniper match, in which every remote opponent appears in
 * the scene as one of the pre-placed Enemy objects. Awake builds the static GameHolder from the
 * connected players and fills in the local player's loadout, and Start subscribes to the local
 * kill, miss, disconnect and briefing events. AssignEnemy then runs once: it binds scene enemies,
 * scopes, health bars and paths to EnemyInstance slots, prepares ghost materials and maps each
 * remote player id to a slot. Photon RPCs such as ChangeScore and ChangeImmortality update the
 * shared holder and refresh the score UI or swap an opponent's materials. Subclasses supply the
 * gameplay reactions through the abstract handlers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityHelpers;
using UnityEngine.SceneManagement;

namespace Gun.PvP
{
    public abstract class PvPSniperMission : CustomMissionBehaviour
    {
        /// <summary>
        /// Names of events passed to Evt; Start registers the literal "PLAYER_KILLED_ENEMY" and
        /// "PLAYER_MISSED_ENEMY", which match the values here, so a change to a value must also
        /// change those literals.
        /// </summary>
        public struct Events
        {
            public const string SESSION_STARTED = "SESSION_STARTED";
            public const string PLAYER_MISSED_ENEMY = "PLAYER_MISSED_ENEMY";
            public const string PLAYER_SHOOTED_ENEMY = "PVP_PLAYER_SHOOTED_ENEMY";
            public const string PLAYER_KILLED_ENEMY = "PLAYER_KILLED_ENEMY";
            public const string ENEMY_WAVE_RESPAWNED = "ENEMY_WAVE_RESPAWNED";

            public const string MEDKIT_USED = "activate_medkit";
            public const string MEDKIT_USED2 = "activateBonus";
        }

        /// <summary>
        /// Method names for Photon RPC calls; ChangeScore and ChangeImmortality below are [PunRPC]
        /// methods with these exact names, so a rename on either side breaks the call.
        /// </summary>
        public struct RPCEventsMethods
        {
            public const string SET_PLAYER_READY    = "SetPlayerReady";
            public const string SET_AI_PLAYER_READY = "SetAIPlayerReady";

            public const string PLAYER_DEALT_DAMAGE     = "PlayerDealtDamage";
            public const string PLAYER_RECEIVED_DAMAGE  = "PlayerReceivedDamage";

            public const string PLAYER_HEALED_HIMSELF   = "PlayerHealedHimself";

            public const string PLAYER_KILLED_ENEMY     = "PlayerKilledEnemy";

            public const string PLAYER_SEE_ENEMY        = "PlayerSeeEnemy";
            public const string PLAYER_DONT_SEE_ENEMY   = "PlayerDontSeeEnemy";

            public const string CHANGE_SCORE            = "ChangeScore";
            public const string CHANGE_ALIVE_STATE      = "ChangeAliveState";
            public const string CHANGE_IMMORTALITY	    = "ChangeImmortality";
            public const string CHANGE_CROUCH_STATE	    = "ChangeCrouchState";
        }
            
        /// <summary>
        /// Shared per-match table of every player's state, indexed in the order AllocateHolder
        /// writes them; one static instance lives in PvPSniperMission.holder.
        /// </summary>
        [System.Serializable]
        public class GameHolder
        {
            public List<PlayerState> states;

            /// <summary>
            /// Creates numOfPlayers default states (empty ids, HP 10), so slots can be filled by
            /// index before any id is known.
            /// </summary>
            public GameHolder(int numOfPlayers)
            {
                states = new List<PlayerState>();
                for(int i = 0; i < numOfPlayers; i++)
                {
                    states.Add(new PlayerState());
                }
            }

            /// <summary>
            /// Linear search by userID; an unknown id logs an error and returns null, so callers
            /// that dereference the result need the id to be in the holder.
            /// </summary>
            public PlayerState GetPlayerState(string playerID)
            {
                PlayerState state = states.Find(id => id.userID == playerID);

                if (state == null)
                {
                    Debug.LogErrorFormat("=== Player {0} was not found in holder! ===", playerID);
                }
                return state;
            }

            /// <summary>
            /// Looks up the static myID, so it is only valid after Awake has set myID and
            /// AllocateHolder has written the ids.
            /// </summary>
            public PlayerState CurrentPlayer
            {
                get
                {
                    return GetPlayerState(myID);
                }
            }

            /// <summary>
            /// Returns the list index, or -1 if no state has this id.
            /// </summary>
            public int GetPlayerPos(string playerID)
            {
                return states.FindIndex(id => id.userID == playerID);
            }

            /// <summary>
            /// All GetAllPlayers* arrays follow the same list order, so index i in each refers to
            /// the same player; GetOrderedResults relies on this.
            /// </summary>
            public string[] GetAllPlayersNicknames()
            {
                return states.Cast<PlayerState>().Select(state => state.nickName).ToArray();
            }

            public int[] GetAllPlayersScores()
            {
                // The float Score is cast to int, which truncates toward zero: 12.9 becomes 12.
                return states.Cast<PlayerState>().Select(state => (int)state.Score).ToArray();
            }

            public int[] GetAllPlayersPrimaryPowers()
            {
                return states.Cast<PlayerState>().Select(state => state.primaryWeaponPower).ToArray();
            }

            public int[] GetAllPlayersSecondaryPowers()
            {
                return states.Cast<PlayerState>().Select(state => state.secondaryWeaponPower).ToArray();
            }

            public string[] GetAllPlayersCountries()
            {
                return states.Cast<PlayerState>().Select(state => state.country).ToArray();
            }

            public WeaponItem[] GetAllPlayersPrimaryWeapons()
            {
                return states.Cast<PlayerState>().Select(state => state.primaryWeapon).ToArray();
            }

            public WeaponItem[] GetAllPlayersSecondaryWeapons()
            {
                return states.Cast<PlayerState>().Select(state => state.secondaryWeapon).ToArray();
            }

            public string[] GetAllPlayersPrimarySkins()
            {
                return states.Cast<PlayerState>().Select(state => state.primaryWeaponSkinKey).ToArray();
            }

            public string[] GetAllPlayersSecondarySkins()
            {
                return states.Cast<PlayerState>().Select(state => state.secondaryWeaponSkinKey).ToArray();
            }

            /// <summary>
            /// Returns ids of players with HP above zero who are neither crouching nor immortal;
            /// IsAlive is true for immortal players too, but the later filter removes them.
            /// </summary>
            public string[] GetAllPossibleTargets()
            {
                return states.Cast<PlayerState>().Where(
                    state => state.IsAlive).Where(
                    state => !state.IsCrouching).Where(
                    state => !state.Immortal).Select(
                    state => state.userID).ToArray();
            }

            public bool IsAlive(string playerID)
            {
                return GetPlayerState(playerID).IsAlive;
            }

            /// <summary>
            /// Expects a known id, because GetPlayerPos gives -1 for an unknown one and states[-1]
            /// throws ArgumentOutOfRangeException.
            /// </summary>
            public void KillPlayer(string playerID)
            {
                states[GetPlayerPos(playerID)].HP = 0;
            }

            /// <summary>
            /// Subtracts through the HP setter and reports whether the hit was lethal: HP 10 minus
            /// 4 leaves 6 and returns false; a further 7 leaves -1 and returns true. HP is not
            /// clamped at zero.
            /// </summary>
            public bool DealDamage(string playerID, float damage)
            {
                PlayerState player = GetPlayerState(playerID);
                player.HP -= damage;
                return player.HP <= 0;
            }

            public void HealPlayer(string playerID)
            {
                // Restores the starting value of 10 through the HP setter, which for the local
                // player also raises the on-screen health.
                GetPlayerState(playerID).HP = 10;
            }

            /// <summary>
            /// Returns ids of every state whose isAimingAt equals the local Photon user id.
            /// </summary>
            public string[] GetPlayersWhoSeePlayer(string playerID)
            {
                return states.Cast<PlayerState>().Where(
                    state => state.IsAimingAtLocalPlayer).Select(
                    state => state.userID).ToArray();
            }

            /// <summary>
            /// Builds a new list without the id, so the players after it move down one index and
            /// every GetAllPlayers* array gets one shorter.
            /// </summary>
            public void RemovePlayer(string playerID)
            {
                states = states.Cast<PlayerState>().Where(state => state.userID != playerID).ToList();
            }
        }
        
        /// <summary>
        /// One player's match data; remote players' fields are filled in AssignRealPlayers, the
        /// local player's in AllocateHolder.
        /// </summary>
        [System.Serializable]
        public class PlayerState
        {
            
            public int pvpRankPoints;
            public WeaponItem primaryWeapon;
            public int primaryWeaponPower;
            public string primaryWeaponSkinKey;
            public WeaponItem secondaryWeapon;
            public int secondaryWeaponPower;
            public string secondaryWeaponSkinKey;
            float _currentScore;
            bool _isImmortal;
            bool _isCrouching;
            public bool isAI;

            public string userID = "";
            public string nickName = "";
            public string country = "";
            /// <summary>
            /// Starts at 10, the same full-health value used by HealPlayer and AllocateHolder.
            /// </summary>
            private float currentHP = 10;
            /// <summary>
            /// User id of the player this player is aiming at, or empty.
            /// </summary>
            public string isAimingAt = "";
            public string lastKilledBy = "";

            public PlayerState() { }

            public float Score
            {
                get { return _currentScore; }
                set { _currentScore = value; }
            }

            /// <summary>
            /// For the local player's state the setter mirrors each change into PlayerManager's
            /// health: a drop from 10 to 7 calls TakeDamage(3, small random offset), while a rise
            /// or equal value sets Health directly. The comparison reads the old HP, so currentHP
            /// must only be assigned after it.
            /// </summary>
            public float HP
            {
                get { return currentHP; }
                set
                {
                    if (userID == myID)
                    {
                        if (value < HP)
                        {
                            PlayerManager.instance.playerHealth.TakeDamage(HP - value, Random.insideUnitSphere * 0.1f);
                        }
                        else
                        {
                            PlayerManager.instance.playerHealth.Health = value;
                        }
                    }
                    currentHP = value;
                }
            }

            /// <summary>
            /// When the state belongs to the local Photon user, each assignment also dispatches
            /// TurnImmortalOn or TurnImmortalOff.
            /// </summary>
            public bool Immortal
            {
                get { return _isImmortal; }
                set
                {
                    _isImmortal = value;
                    if (PhotonNetwork.player.UserId == userID)
                    {
                        if (value)
                            Evt.Dispatch("TurnImmortalOn");
                        else
                            Evt.Dispatch("TurnImmortalOff");
                    }

                }
            }

            public bool IsAlive
            {
                // An immortal player counts as alive even when HP is zero or below.
                get { return HP > 0 || Immortal; }
            }

            public bool IsCrouching
            {
                get { return _isCrouching; }
                set { _isCrouching = value; }
            }

            public bool IsAimingAtLocalPlayer
            {
                get { return isAimingAt == PhotonNetwork.player.UserId; }
            }
        }
        
        /// <summary>
        /// Everything bound to one opponent slot: the scene enemy and its components, the matching
        /// holder state, the path index and the two material sets used to toggle the ghost look.
        /// </summary>
        public class EnemyInstance
        {
            public GameObject enemy;
            public Enemy enemyScript;

            public EnemyShooting enemyShooting;
            public AnimationStateController animations;
            public EnemyHealthBar enemyHealthbar;
            public string enemyID;

            public PlayerState state;
            public SniperScopeFlashingController scope;
            public int usedPath;

            public SkinnedMeshRenderer[] renderers;
            public Material[] originalMaterials;
            public Material[] ghostMaterials;

            public Sequence respawnSeq;
        }

        /// <summary>
        /// One row of the score table built by GetOrderedResults; playerNum is the holder index
        /// before sorting.
        /// </summary>
        public class ResultEntry
        {
            public int playerNum;
            public string name;
            public string country;
            public int score;
            public WeaponItem primaryWeapon;
            public WeaponItem secondaryWeapon;
            public string primaryWeaponSkinKey;
            public string secondaryWeaponSkinKey;
            public int secondaryWeaponPower;
            public int primaryWeaponPower;
            public int medals;
        }

        /// <summary>
        /// Rolling history of spawn path indices, capped by RegisterSpawnUsed at twice the number
        /// of enemy slots.
        /// </summary>
        protected List<int> previousUsedSpawnpoints = new List<int>();

        protected GameObject player;
        
        protected EnemyInstance[] ei;

        /// <summary>
        /// Maps each scene enemy to the user id of the remote player it represents; filled in
        /// AssignRealPlayers.
        /// </summary>
        protected Dictionary<Enemy, string> enemyToNumMap;
        /// <summary>
        /// Maps a remote user id to its index in ei; ChangeImmortality needs the sender to have an
        /// entry here.
        /// </summary>
        protected Dictionary<string, int> playerIDToEnemyNum;

        protected EnemyPath[] _enemyPaths;
        /// <summary>
        /// Maps each scene path to its index in _enemyPaths; AssignEnemy reads it for every enemy's
        /// path.
        /// </summary>
        protected Dictionary<EnemyPath, int> enemyPathToNum;

        protected List<PvPSniperAI> aiPlayers = new List<PvPSniperAI>();

        /// <summary>
        /// Static so that PlayerState, a nested class with no reference to the mission, can tell
        /// whether it is the local player's state.
        /// </summary>
        protected static string myID;
        protected PhotonMultiplayerManager pmm;
        protected PhotonView view;
        protected bool _gameStarted = false;
        protected bool _playerWasSetAsReady = false;

        /// <summary>
        /// Current path index per enemy slot, sized to the number of active enemies in AssignEnemy.
        /// </summary>
        protected int[] _currentlyUsedSpawnpoints;

        /// <summary>
        /// Static and public so other code can reach the match state; OnDestroy sets it back to
        /// null.
        /// </summary>
        public static GameHolder holder;

        [SerializeField] protected int[] animType;
        protected int numOfAIPlayers = 0;


        string ghostShader = "Unlit/SpecialFX/Cool Hologram";
        string originalShader = "Mobile/Diffuse";
        GameObject _goButton;

        public abstract void PlayerKilledEnemy(string senderID, string killedID, bool headshot);
        public abstract void PlayerKilledEnemy(Enemy enemy, bool headshot);
        public abstract void LocalPlayerWasKilled(string killedBy, bool headshot, float damage, string weaponKey);
        public abstract void PlayerShootedEnemy(Enemy enemy, bool headshot);
        public abstract void PlayerMissedEnemy(Enemy enemy);
        public abstract void PlayerSeeEnemy(string senderID, string receiverID);
        public abstract void PlayerDontSeeEnemy(string senderID);
        public abstract void PlayerDisconnected(string playerID);
        public abstract void EnemySeeLocalPlayer(string playerID);
        public abstract void EnemyDontSeeLocalPlayer(string playerID);

        /// <summary>
        /// Returns false, so the online branches in Awake, SetAIPlayers, AllocateHolder and
        /// AssignRealPlayers are the ones that run.
        /// </summary>
        public static bool OfflineTestInEditor
        {
            get
            {
                return false;
            }
        }

        public bool IsHost
        {
            get
            {
                // True for the Photon host and also in offline play.
                return PhotonMultiplayerManager.IsHost || PhotonMultiplayerManager.IsOffline;
            }
        }

        #region HANDLE_EVENTS
        /// <summary>
        /// Each registration here is paired with an Unregister in OnDestroy; both must use the same
        /// event names and handler signatures.
        /// </summary>
        public void Start()
        {
            Evt.Register<GameObject>("InGameBriefing.BriefingShowedUp", LoadingCompleted);
            Evt.Register<Enemy, bool>("PLAYER_KILLED_ENEMY", PlayerKilledEnemy);
            Evt.Register<Enemy>("PLAYER_MISSED_ENEMY", PlayerMissedEnemy);
            Evt.Register<string>("PhotonMultiplayerManager.PlayerDisconnected", PlayerDisconnected);
        }

        #endregion

        #region AWAKE AND DESTROY
        /// <summary>
        /// Order matters: holder must exist and myID must be set before AllocateHolder copies
        /// player data, since the HP setter there compares ids with myID.
        /// </summary>
        private void Awake()
        {
            pmm = PhotonMultiplayerManager.Instance;
            pmm.Log("SM_Awake");
            enemyPathToNum = new Dictionary<EnemyPath, int>();
            enemyToNumMap = new Dictionary<Enemy, string>();
            playerIDToEnemyNum = new Dictionary<string, int>();
            
            view = GetComponent<PhotonView>();

            if (!OfflineTestInEditor)
            {
                // One slot per connected player; AllocateHolder fills them in the same enumeration
                // order.
                holder = new GameHolder(pmm.connectedPlayers.Count);
                pmm.Log("HolderFor{0}P_Created", pmm.connectedPlayers.Count);

                myID = PhotonNetwork.player.UserId;

                if(myID == null)
                {
                    Debug.LogErrorFormat("=== UserID is null!");
                }
            }
            else
            {
                holder = new GameHolder(pmm.choosenMaxPlayers);
                myID = "playerID0";
            }

            SetAIPlayers();
            AllocateHolder();
        }
        
        /// <summary>
        /// Reads the AI count from the multiplayer manager and hands the Photon view to the AI
        /// manager before it adds AI players.
        /// </summary>
        void SetAIPlayers()
        {
            if (!OfflineTestInEditor)
            {
                numOfAIPlayers = pmm.numOfAIPlayers;
            }
            else
            {
                numOfAIPlayers = pmm.choosenMaxPlayers - 1;
            }

            pmm.Log("Num of AI players: {0}", numOfAIPlayers);

            PvPSniperAIManager.Instance.currentView = view;
            PvPSniperAIManager.Instance.AddAIPlayers();
        }

        /// <summary>
        /// Copies each connected player into the holder slot of the same enumeration index; the
        /// holder was sized from the same collection, so i stays in range.
        /// </summary>
        void AllocateHolder()
        {
            if (OfflineTestInEditor)
            {
                return;
            }
            
            int i = 0;
            foreach(var p in pmm.connectedPlayers.Values)
            {
                pmm.Log("AssigningConnectedPlayer_{0}: {1}", i, p.nickname);
                            
                    holder.states[i].isAimingAt = string.Empty;
                    holder.states[i].nickName = p.nickname;
                    holder.states[i].Score = 0;
                    // userID is written before HP so the HP setter can recognise the local player;
                    // with the default 10 and a new value of 10, it sets the local Health to 10
                    // rather than applying damage.
                    holder.states[i].userID = p.userID;
                    holder.states[i].HP = 10;

                holder.states[i].isAI = p.isAI;
                            
                    // Only the local player's country and loadout are copied here; opponents get
                    // theirs in AssignRealPlayers.
                    if (holder.states[i].userID == myID)
                    {
                        var player = pmm.connectedPlayers[holder.states[i].userID];
                        holder.states[i].country = player.CountryISOCode;

                        holder.states[i].primaryWeapon = EquipmentManager.Instance.GetWeaponByItemKey(player.PrimaryWeaponKey);
                        holder.states[i].primaryWeaponPower = player.PrimaryWeaponPower;
                        holder.states[i].primaryWeaponSkinKey = player.PrimaryWeaponSkinKey;
                        holder.states[i].secondaryWeapon = EquipmentManager.Instance.GetWeaponByItemKey(player.SecondaryWeaponKey);
                        holder.states[i].secondaryWeaponPower = player.SecondaryWeaponPower;
                        holder.states[i].secondaryWeaponSkinKey = player.SecondaryWeaponSkinKey;
                    }
                
                i++;
            }
        }

        /// <summary>
        /// Clearing the static holder stops a later scene from reading this match's states.
        /// </summary>
        protected virtual void OnDestroy()
        {
            Evt.Unregister<Enemy, bool>("PLAYER_KILLED_ENEMY", PlayerKilledEnemy);
            Evt.Unregister<Enemy>("PLAYER_MISSED_ENEMY", PlayerMissedEnemy);
            Evt.Unregister<string>("PhotonMultiplayerManager.PlayerDisconnected", PlayerDisconnected);
            Evt.Unregister<GameObject>("InGameBriefing.BriefingShowedUp", LoadingCompleted);
            holder = null;
        }

        #endregion

        /// <summary>
        /// Keeps the ready button sent by the briefing event.
        /// </summary>
        void LoadingCompleted(GameObject readyButton)
        {
            _goButton = readyButton;
        }

        #region ASSIGN_AND_CONFIGURE
        /// <summary>
        /// Runs only while ei is null or empty, so a second call does nothing. It prepares paths
        /// first, binds scene objects to slots, then materials, then player ids; the slot data must
        /// exist before ProcessMaterials and AssignRealPlayers read it.
        /// </summary>
        protected void AssignEnemy()
        {

            pmm.Log("AssigningEnemyToPlayers");

            if (ei == null || ei.Length == 0)
            {
                AssignEnemyPaths();

                // One slot per opponent: with 4 connected players there are 3 slots.
                ei = new EnemyInstance[pmm.connectedPlayers.Count - 1];
                pmm.Log("AssignedEI_For_{0}_players", (pmm.connectedPlayers.Count - 1));

                var enemiesInScene = FindObjectsOfType<Enemy>();
                if (enemiesInScene != null && enemiesInScene.Length > 0)
                {
                    // Extra scene enemies are deactivated and the search repeated, since
                    // FindObjectsOfType returns only active objects: 5 enemies for 3 slots gives a
                    // surplus of 2, the first two are hidden and 3 remain. With fewer enemies than
                    // slots the loop does nothing.
                    int surplus = enemiesInScene.Length - (pmm.connectedPlayers.Count - 1);
                    if (surplus != 0)
                    {
                        for (int i = 0; i < surplus; i++)
                        {
                            enemiesInScene[i].gameObject.SetActive(false);
                        }
                        enemiesInScene = FindObjectsOfType<Enemy>();
                    }

                    _currentlyUsedSpawnpoints = new int[enemiesInScene.Length];

                    SniperScopeFlashingController[] scopes = FindObjectsOfType<SniperScopeFlashingController>();
                    
                    // Scopes and health bars are paired with enemies purely by array index.
                    for (int i = 0; i < enemiesInScene.Length; i++)
                    {
                        ei[i] = new EnemyInstance()
                            {
                                scope = scopes[i],
                                enemyScript = enemiesInScene[i],
                                enemy = enemiesInScene[i].transform.gameObject
                            };

                        ei[i].enemyShooting = ei[i].enemy.GetComponent<EnemyShooting>();
                        ei[i].animations = ei[i].enemy.GetComponent<AnimationStateController>();
                        ei[i].renderers = ei[i].enemy.GetComponentsInChildren<SkinnedMeshRenderer>();

                        var hb = EnemyHealthBarManager.EnemyHealthBarManagerInstance.healthBars[i];

                        hb.AssignEnemy(ei[i].enemyScript, false);

                        ei[i].enemyHealthbar = hb;
                        // Every enemy's path must be among the paths found by AssignEnemyPaths, or
                        // the dictionary lookup throws KeyNotFoundException.
                        ei[i].usedPath = enemyPathToNum[ei[i].enemyScript.enemyPath];
                        RegisterSpawnUsed(i, enemyPathToNum[ei[i].enemyScript.enemyPath]);
                    }

                    ProcessMaterials();

                    AssignRealPlayers();
                }
                else
                {
                    pmm.Log("EnemyDontExistButScriptWantsThem!");
                }

                // Set even when no enemies were found, so the match counts as started either way.
                _gameStarted = true;
                player = GameObject.FindGameObjectWithTag("Player");

                Evt.Dispatch("BoostItemDisplay.HIDE_GRENADES");
                Evt.Dispatch("BoostItemDisplay.HIDE_ADRENALINE");
            }
        }

        /// <summary>
        /// Builds the path-to-index map once; later calls return at once because _enemyPaths is
        /// already set.
        /// </summary>
        private void AssignEnemyPaths()
        {

            pmm.Log("AssigningPaths");

            if (_enemyPaths != null)
            {
                return;
            }
            _enemyPaths = FindObjectsOfType<EnemyPath>();
            if (enemyPathToNum == null)
            {
                enemyPathToNum = new Dictionary<EnemyPath, int>();
            }

            for (int i = 0; i < _enemyPaths.Length; i++)
            {
                enemyPathToNum.Add(_enemyPaths[i], i);
            }
        }

        /// <summary>
        /// Gives each remote player, in enumeration order, the next slot and skips the local
        /// player: with players A (local), B and C, B gets slot 0 and C slot 1. Returns the number
        /// of slots filled.
        /// </summary>
        private int AssignRealPlayers()
        {
            int i = 0;
            if (!OfflineTestInEditor)
            {
                pmm.Log("RealPlayers2EI");

                foreach (var p in pmm.connectedPlayers.Values)
                {
                    if (p.userID == PhotonNetwork.player.UserId)
                    {
                        continue;
                    }
                    ei[i].enemyScript.customHealthBarName = p.nickname;
                    ei[i].enemyScript.currentHp = 10;
                    ei[i].enemyID = p.userID;
                    ei[i].enemyHealthbar.SetFlagAttached(true, p.CountryISOCode);
                    ei[i].enemyHealthbar.SetEnemyName(p.nickname);
                    ei[i].state = holder.GetPlayerState(p.userID);
                    ei[i].state.country = p.CountryISOCode;
                    ei[i].state.pvpRankPoints = p.PvpRankPoints;
                    ei[i].state.primaryWeapon = EquipmentManager.Instance.GetWeaponByItemKey(p.PrimaryWeaponKey);
                    ei[i].state.primaryWeaponPower = p.PrimaryWeaponPower;
                    ei[i].state.primaryWeaponSkinKey = p.PrimaryWeaponSkinKey;
                    ei[i].state.secondaryWeapon = EquipmentManager.Instance.GetWeaponByItemKey(p.SecondaryWeaponKey);
                    ei[i].state.secondaryWeaponPower = p.SecondaryWeaponPower;
                    ei[i].state.secondaryWeaponSkinKey = p.SecondaryWeaponSkinKey;
                    ei[i].state.isAI = p.isAI;
                    pmm.Log("AssignedP2EI");
                    if (ei[i].state == null)
                    {
                        Debug.LogErrorFormat("!=!=!= Holder probably doesn't have player {0}", p.userID);
                        foreach (var player in holder.states)
                        {
                            Debug.LogWarningFormat("====== Players in holder: {0}", player.userID);
                        }
                    }

                    // Dictionary.Add throws on a repeated id or enemy, so each player and slot may
                    // be mapped only once.
                    playerIDToEnemyNum.Add(p.userID, i);

                    Debug.LogFormat("=== Adding player {0} as {1}", p.userID, i);
                    // i is incremented here, so the log below uses i - 1 for the same slot.
                    enemyToNumMap.Add(ei[i++].enemyScript, p.userID);

                    Debug.LogFormat("=== Adding enemy {0} as {1}", ei[i - 1].enemyScript, p.userID);
                }
            }

            return i;
        }
        #endregion

        #region UTILS
        /// <summary>
        /// Photon RPC: stores the sender's new score in the holder and then rebuilds the position
        /// indicator.
        /// </summary>
        [PunRPC]
        protected void ChangeScore(string senderID, float newValue)
        {
            holder.GetPlayerState(senderID).Score = newValue;

            ActualizeUIScores();
        }

        protected void ActualizeUIScores()
        {
            // Sends the sorted table plus the local nickname, so the indicator can find the local
            // player's row.
            PvPSniperMission.ResultEntry[] currentResults = GetOrderedResults();
            string myNickname = holder.CurrentPlayer.nickName;

            Evt.Dispatch("PvPPositionIndicatorController.ActualizePosition", currentResults, myNickname);
        }

        /// <summary>
        /// Zips the parallel holder arrays into rows and sorts them by score, highest first.
        /// OrderByDescending is stable, so ties keep holder order: scores 5, 12, 5 give rows 1, 0,
        /// 2. medals stays at its default of 0.
        /// </summary>
        protected PvPSniperMission.ResultEntry[] GetOrderedResults()
        {
            string[] names = holder.GetAllPlayersNicknames();
            int[] scores = holder.GetAllPlayersScores();
            string[] countries = holder.GetAllPlayersCountries();
            var primaryWeapons = holder.GetAllPlayersPrimaryWeapons();
            var secondaryWeapons = holder.GetAllPlayersSecondaryWeapons();
            var primarySkins = holder.GetAllPlayersPrimarySkins();
            var secondarySkins = holder.GetAllPlayersSecondarySkins();
            var primaryPowers = holder.GetAllPlayersPrimaryPowers();
            var secondaryPowers = holder.GetAllPlayersSecondaryPowers();

            ResultEntry[] scoresSortedUI = new ResultEntry[names.Length];

            for (int i = 0; i < names.Length; i++)
            {
                scoresSortedUI[i] = new ResultEntry()
                {
                    playerNum = i,
                    name = names[i],
                    country = countries[i],
                    score = scores[i],
                    primaryWeapon = primaryWeapons[i],
                    primaryWeaponPower = primaryPowers[i],
                    secondaryWeapon = secondaryWeapons[i],
                    secondaryWeaponPower = secondaryPowers[i],
                    primaryWeaponSkinKey = primarySkins[i],
                    secondaryWeaponSkinKey = secondarySkins[i]
                };
            }

            return scoresSortedUI.OrderByDescending(x => x.score).ToArray();
        }

        /// <summary>
        /// Photon RPC: for a remote sender it swaps that opponent's slot between ghost and normal
        /// materials; for the local player it dispatches the immortality UI events.
        /// </summary>
        [PunRPC]
        protected void ChangeImmortality(string senderID, bool newValue)
        {
            holder.GetPlayerState(senderID).Immortal = newValue;

            if (senderID != myID)
            {
                ChangeShader(playerIDToEnemyNum[senderID], newValue);
            }
            else
            {
                if (newValue)
                {
                    Evt.Dispatch("TurnImmortalOn");
                }
                else
                {
                    Evt.Dispatch("TurnImmortalOff");
                }
            }
        }
        #endregion

        #region BODY_SKINS
        /// <summary>
        /// Order matters: ghost arrays are sized first, then the originals are captured, and only
        /// then are ghost copies built from those originals.
        /// </summary>
        private void ProcessMaterials()
        {
            pmm.Log("ProcessingMaterials");

            AllocateMaterials();
            AssignOriginalMaterials();
            CreateMaterials();
        }

        private void AllocateMaterials()
        {
            for (int i = 0; i < ei.Length; i++)
            {
                ei[i].ghostMaterials = new Material[ei[i].renderers.Length];
            }
        }

        private void AssignOriginalMaterials()
        {
            for (int i = 0; i < ei.Length; i++)
            {
                // Keeps only the first material of each skinned renderer, so one ghost material is
                // made per renderer.
                ei[i].originalMaterials = ei[i].renderers.Select(arg => arg.materials[0]).ToArray();
            }
        }

        /// <summary>
        /// Each ghost material is a copy of the original switched to the hologram shader found by
        /// name, keeping the original main texture with a black tint, half transparency and zero
        /// cutout and distance values.
        /// </summary>
        private void CreateMaterials()
        {
            for (int i = 0; i < ei.Length; i++)
            {
                for (int j = 0; j < ei[i].originalMaterials.Length; j++)
                {
                    ei[i].ghostMaterials[j] = new Material(ei[i].originalMaterials[j]);
                    ei[i].ghostMaterials[j].name = "Custom material";
                    ei[i].ghostMaterials[j].shader = Shader.Find(ghostShader);
                    ei[i].ghostMaterials[j].SetTexture("_MainTex", ei[i].originalMaterials[j].GetTexture("_MainTex"));
                    ei[i].ghostMaterials[j].SetColor("_TintColor", new Color(0,0,0,1));
                    ei[i].ghostMaterials[j].SetFloat("_Transparency", .5f);
                    ei[i].ghostMaterials[j].SetFloat("_CutoutThresh", 0);
                    ei[i].ghostMaterials[j].SetFloat("_Distance", 0);
                }
            }
        }

        /// <summary>
        /// The assignment to .material is what sets each renderer's first material to the ghost or
        /// original one for slot enemyNum.
        /// </summary>
        protected void ChangeShader(int enemyNum, bool setGhost)
        {
            if (setGhost)
            {
                for (int i = 0; i < ei[enemyNum].originalMaterials.Length; i++)
                {
                    ei[enemyNum].renderers[i].materials[0] = ei[enemyNum].ghostMaterials[i];
                    ei[enemyNum].renderers[i].material = ei[enemyNum].ghostMaterials[i];
                }
            }
            else
            {
                for (int i = 0; i < ei[enemyNum].originalMaterials.Length; i++)
                {
                    ei[enemyNum].renderers[i].materials[0] = ei[enemyNum].originalMaterials[i];
                    ei[enemyNum].renderers[i].material = ei[enemyNum].originalMaterials[i];
                }
            }
        }
        #endregion

        #region POSITION_HELPER
        /// <summary>
        /// Records the enemy's current path and appends it to the history, dropping the oldest
        /// entry at the cap: with 3 slots the cap is 6, so a seventh spawn removes the first. Needs
        /// ei and _currentlyUsedSpawnpoints to be allocated.
        /// </summary>
        public void RegisterSpawnUsed(int enemy, int spawn)
        {
            _currentlyUsedSpawnpoints[enemy] = spawn;

            if (previousUsedSpawnpoints.Count < ei.Length*2)
            {
                previousUsedSpawnpoints.Add(spawn);
            }
            else
            {
                previousUsedSpawnpoints.RemoveAt(0);
                previousUsedSpawnpoints.Add(spawn);
            }
        }

        /// <summary>
        /// Returns the history followed by the current path of each slot; a path can appear more
        /// than once.
        /// </summary>
        public List<int> GetUsedSpawnPositions()
        {
            return previousUsedSpawnpoints.Concat(_currentlyUsedSpawnpoints).ToList();
        }
        #endregion

        #region FIND_GO_BUTTON
        /// <summary>
        /// Checks whether the leaderboard header object, whose parent is the ready button, is in
        /// the scene.
        /// </summary>
        bool GoButtonExist()
        {
            return GameObject.Find("dec_leaderBoardHeader") != null;
        }

        /// <summary>
        /// The ready state is green, enabled and labelled "GO!"; otherwise the button is red,
        /// disabled and labelled "WAIT". The label is on the button's first child.
        /// </summary>
        void SetGoButtonStance(bool ready)
        {
            if (GoButtonExist())
            {
                GameObject go = GameObject.Find("dec_leaderBoardHeader").transform.parent.gameObject;

                go.GetComponent<UISprite>().color = ready ? Color.green : Color.red;
                go.GetComponent<UIButtonDelegate>().isEnabled = ready;

                go.transform.GetChild(0).GetComponent<UIText>().text = ready ? "GO!" : "WAIT";
            }
        }
        #endregion
    }
}
