/*
 * Drives the bot opponents in a PvP sniper match. A lazily created singleton adds one PvPSniperAI
 * component for each connected player except the local one, fills the matching slot in the shared
 * mission holder, and on the master client announces each bot as ready. Bot actions (seeing,
 * shooting, crouching) go to every client as RPCs on currentView. Damage to AI players is settled
 * only on the master client, which lowers HP, broadcasts death, and schedules a respawn and a
 * short immortality window through Delayed sequences. AddAIPlayers must run before ResumeAI,
 * SetPlayerAsAI or the damage path, since they read the _snipers dictionary it creates.
 */
namespace Gun.PvP
{
    using UnityEngine;
    using UnityEngine.UI;
    using System.Linq;
    using UnityEngine.Events;
    using UnityHelpers;
    using System.Collections.Generic;

    public class PvPSniperAIManager : MonoBehaviour
    {
        #region members

        private static PvPSniperAIManager _instance;

        public PhotonView currentView;

        /// <summary>
        /// Read once when the component is created, so this field keeps whatever
        /// PvPSniperMission.holder gave at that moment.
        /// </summary>
        private PvPSniperMission.GameHolder holder = PvPSniperMission.holder;

        private int numOfPlayers;

        private Dictionary<string, PvPSniperAI> _snipers;
        /// <summary>
        /// Maps each slot index, as a string, to the same index.
        /// </summary>
        private Dictionary<string, int> _aiIdToNum = new Dictionary<string, int>();

        private PhotonMultiplayerManager pmm;
        private int numOfRealPlayers;
        private int _numOfAIPlayers;
        private bool _isInitialized = false;

        /// <summary>
        /// Both lists are used as queues and their callbacks remove index 0, which works because
        /// every entry in a list has the same delay (11 s or 3 s) and so finishes in the order it
        /// was added.
        /// </summary>
        private List<Sequence> _currentRespawnSequences = new List<Sequence>();
        private List<Sequence> _currentImmortalSequences = new List<Sequence>();

        #endregion

        public static PvPSniperAIManager Instance
        {
            get
            {
                // A missing instance is created on a new GameObject at first access.
                if (_instance == null)
                {
                    var go = new GameObject("PvPSniperAIManager");

                    _instance = go.AddComponent<PvPSniperAIManager>();

                    return _instance;
                }
                else
                {
                    return _instance;
                }
            }
        }


        public bool IsMasterClient { get { return PhotonMultiplayerManager.IsHost || PhotonMultiplayerManager.IsOffline; } }


        private void OnEnable()
        {
            pmm = PhotonMultiplayerManager.Instance;
            numOfRealPlayers = PhotonNetwork.playerList.Length;
            // Cleared so the next AddAIPlayers call runs Initialize again and rebuilds the
            // registries.
            _isInitialized = false;

            EvtBase<EvtDelegate<string>>.Register("PhotonMultiplayerManager.PlayerDisconnected", PlayerDisconnected);
        }


        private void OnDisable()
        {
            EvtBase<EvtDelegate<string>>.Unregister("PhotonMultiplayerManager.PlayerDisconnected", PlayerDisconnected);
        }


        private void PlayerDisconnected(string arg1)
        {
            // Acts only after Initialize has run and only on the master client; the disconnected
            // player's id in arg1 is not used.
            if (_isInitialized && IsMasterClient)
            {
                if (pmm.IsWaitingForAI())
                {
                    pmm.SetAllAIPlayersReady();
                }
            }
        }


        private void Initialize()
        {
            // Counts the player slots other than the local one, e.g. a chosen maximum of 4 gives
            // 3.
            _numOfAIPlayers = pmm.choosenMaxPlayers - 1;

            _snipers = new Dictionary<string, PvPSniperAI>();
            _aiIdToNum.Clear();
            _isInitialized = true;
        }


        public void AddAIPlayers()
        {
            if (!_isInitialized)
            {
                Initialize();
            }

            // i counts only the players kept, so slot 0 in holder.states goes to the first
            // non-local player.
            int i = 0;
            foreach (var connPlayer in pmm.connectedPlayers.Values)
            {
                if (connPlayer.nickname == PhotonNetwork.playerName) continue;

                PvPSniperAI _sniper = gameObject.AddComponent<PvPSniperAI>();
                _sniper.myID = connPlayer.nickname;
                _sniper.myNum = i;
                _sniper.myName = connPlayer.nickname;
                _sniper.mySkill = AIRankPoints2SkillLevel(connPlayer.PvpRankPoints);
                // Human players get a component too; isActiveBot decides whether it is ever
                // started.
                _sniper.isActiveBot = connPlayer.isAI;
                


                pmm.Log("Assigning_AI_{0}: ", i);
                holder.states[i].nickName = _sniper.myName;
                holder.states[i].userID = _sniper.myID;
                holder.states[i].HP = 10;
                holder.states[i].isAI = connPlayer.isAI;

                // Dictionary.Add throws on a key already present, so this loop may run only once
                // per initialization, and nicknames must be unique.
                _aiIdToNum.Add(i.ToString(), i);
                _snipers.Add(_sniper.myName, _sniper);
                i++;

                if (IsMasterClient)
                {
                    // AllBuffered makes Photon store the call, so players who join later receive
                    // it as well.
                    pmm.view.RPC("SetAIPlayerReady", PhotonTargets.AllBuffered, _sniper.myID, _sniper.myName);
                }

            }
        }


        private float AIRankPoints2SkillLevel(int rankPoints)
        {
            // The rank number is divided by 5 and truncated, e.g. rank 12 gives 2.4, which becomes
            // 2; the returned skill is 1 plus that tier's factor.
            int rankNum = (int)(PvPRankManager.Instance.GetRankNumForPoints(rankPoints) / 5f);
            float skillFactor = UserPreferences.GetPvPBotSkillFactor(rankNum);

            return 1f + skillFactor;
        }


        public void StartAI()
        {
            ResumeAI();
        }

        public void SetPlayerAsAI(string playerID)
        {
            // _snipers is keyed by nickname, so an unknown id throws KeyNotFoundException.
            _snipers[playerID].isActiveBot = true;
        }

        public void ResumeAI()
        {
            foreach (var sniper in _snipers.Values)
            {
                // Components of human players stay idle unless SetPlayerAsAI marked them active.
                if (sniper.isActiveBot)
                {
                    sniper.StartAI();
                }
            }
        }


        public void DisableAI()
        {
            foreach (var sniper in _snipers.Values)
            {
                // Every sniper is disabled whatever its isActiveBot flag, and pending respawn
                // sequences are aborted.
                sniper.Disable();
                foreach (var sequence in _currentRespawnSequences)
                {
                    sequence.Abort();
                }
            }
        }


        public void SetAIPlayersReady()
        {
            if (IsMasterClient)
            {
                foreach (var sniper in _snipers.Values)
                {
                    if (sniper.isActiveBot)
                        pmm.view.RPC("SetAIPlayerReady", PhotonTargets.AllBuffered, sniper.myID, sniper.myName);
                }
            }


        }



        #region Sniper Action Methods

        public void AISeePlayer(string aiName, string target)
        {
            currentView.RPC("PlayerSeeEnemy", PhotonTargets.AllBuffered, aiName, target);

        }

        public void AIDontSeePlayer(string aiName)
        {

            currentView.RPC("PlayerDontSeeEnemy", PhotonTargets.AllBuffered, aiName);

        }


        public void AIShootedToEnemy(string aiID, string aiNickname, string targettedEnemy, float damage, bool headshot)
        {
            string weaponKey = string.Empty;

            if (pmm != null)
            {
                var bot = pmm.connectedPlayers[aiNickname];
                weaponKey = bot.PrimaryWeaponKey;
                // The secondary weapon is reported on about 30% of shots; weaponKey stays empty
                // when pmm is null.
                if (Random.Range(0f,1f) > .7f)
                {
                    weaponKey = bot.SecondaryWeaponKey;
                }

            }

            currentView.RPC("PlayerDealtDamage", PhotonTargets.AllBuffered, aiID, targettedEnemy, damage, headshot, weaponKey);
        }


        public void AICrouch(string myID)
        {
            // Sent to All, which is unbuffered, so late joiners don't get crouch changes. AICrouch
            // passes false and AIStandUp passes true.
            currentView.RPC("ChangeCrouchState", PhotonTargets.All, myID, false);
        }

        public void AIStandUp(string myID)
        {
            currentView.RPC("ChangeCrouchState", PhotonTargets.All, myID, true);
        }

        #endregion

        #region PvPSniper implementation

        public void PlayerSeeEnemy(string senderID, string receiverID)
        {
            // receiverID is the bot being seen; senderID is the player who saw it.
            if (_snipers.ContainsKey(receiverID))
            {
                _snipers[receiverID].PlayerSeeMe(senderID);
            } else
            {
                Debug.LogErrorFormat("Error: Player see enemy {0} doesnt exist in register. Sender {1}", receiverID, senderID);
            }

        }


        public void PlayerDealtDamage(string shooterID, string receiverID, float damage, bool headshot)
        {
            // Hits are settled only on the master client, only for AI receivers, and dead or
            // immortal bots ignore them.
            if (!IsMasterClient) return;

            if (IsAI(receiverID))
            {
                var state = holder.GetPlayerState(receiverID);
                if (!state.IsAlive || state.Immortal) return;

                holder.DealDamage(receiverID, damage);
                _snipers[receiverID].Shooted(shooterID, state.HP, damage);

                currentView.RPC("PlayerReceivedDamage", PhotonTargets.All, receiverID, shooterID, state.HP, damage);

                // E.g. a bot at 3 HP hit for 4 falls to -1, so the death goes out and Respawn is
                // queued 11 seconds later.
                if (state.HP <= 0)
                {
                    currentView.RPC("ChangeAliveState", PhotonTargets.All, receiverID, false, shooterID, damage);
                    _currentRespawnSequences.Add(Delayed.Call(11f, () => Respawn(receiverID)));

                }
            }
        }


        /// <summary>
        /// The &amp;&amp; order matters: IsAI(killedBy) runs only for a bot's death, so an empty
        /// killedBy with newValue true never reaches the lookup.
        /// </summary>
        public void ChangeAliveState(string senderID, bool newValue, string killedBy)
        {
            if (IsMasterClient)
            {
                // Only a bot killer is credited here; a human killer's own client adds his kill's 5
                // through its kill events, so crediting him here too would count it twice.
                if (IsAI(senderID) && !newValue && IsAI(killedBy))
                {
                    var state = holder.GetPlayerState(killedBy);
                    // The killing bot's recorded score is raised by 5.
                    currentView.RPC("ChangeScore", PhotonTargets.All, state.userID, state.Score + 5f);
                }
            }
        }


        public string GetPossibleTarget(string idToSkip)
        {
            // Random.Range with ints excludes the maximum, so with 3 candidates the index is 0 to
            // 2; an empty result means no target.
            var enemies = holder.GetAllPossibleTargets().Cast<string>().Where(enemy => enemy != idToSkip).ToArray();

            if (enemies.Length == 0) return string.Empty;

            return enemies[Random.Range(0, enemies.Length)];
        }


        public bool TargetIsAvailable(string target)
        {
            // The empty string is the no-target value from GetPossibleTarget. A target counts only
            // if it is alive, not immortal and not crouching.
            if (target == string.Empty) return false;

            var isAvailable = holder.GetPlayerState(target).IsAlive && !holder.GetPlayerState(target).Immortal && !holder.GetPlayerState(target).IsCrouching;

            return isAvailable;
        }


        public float GetPlayerHP(string targettedEnemy)
        {
            return holder.GetPlayerState(targettedEnemy).HP;
        }

        public bool IsAI(string playerIdOrName)
        {
            // The indexer throws KeyNotFoundException for a key that isn't a connected player's
            // nickname.
            return (pmm.connectedPlayers[playerIdOrName].isAI);
        }


        private void Respawn(string playerID)
        {
            if (_snipers != null)
            {
                _snipers[playerID].Respawn();
                currentView.RPC("ChangeAliveState", PhotonTargets.AllBuffered, playerID, true, string.Empty, 0f);
                currentView.RPC("ChangeImmortality", PhotonTargets.All, playerID, true);

                // Drops the oldest respawn sequence, which is this one. E.g. a bot killed at time
                // t respawns at t+11 and can be hit again from t+14.
                _currentRespawnSequences.RemoveAt(0);
                _currentImmortalSequences.Add(Delayed.Call(3f, () =>
                {
                    currentView.RPC("ChangeImmortality", PhotonTargets.All, playerID, false);
                    _currentImmortalSequences.RemoveAt(0);
                }));

            }


        }


        #endregion

    }


}
