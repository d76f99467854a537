using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gun.PvP
{
  public class PvPSniperMissionDeathmatchBehaviour : PvPSniperMission
  {
    /// <summary>
    /// Has the same text as the literal under which InitializeBehaviour registers OnInitialize, so
    /// dispatching this event turns the object on.
    /// </summary>
    public const string ACTIVATE_PVP_SNIPER_DEATHMATCH = "PvPSniperMissionDeathmatchBehaviour.Activate";
    private const int WEAPON_SCALE_MODIFIER = 100;
    private const string HEADSHOT_TEXT_DISPLAYER = "EnemyHeadshotKill";
    private const string HEADSHOT_TEXT_RESET = "EnemyKillWithoutHeadshot";
    private const string DISPLAY_BLOOD_SPLATTER = "CurrentHealthForBloodSplatter";
    /// <summary>
    /// Angle in degrees between the camera's forward direction and the direction to an opponent,
    /// below which CheckAngleToEnemy counts that opponent as aimed at.
    /// </summary>
    private const float SCOPE_NOTIFICATION_MAX_ANGLE = 7f;
    /// <summary>
    /// Static, so the value outlives this instance; Start reloads it from UserPreferences, and each
    /// paid respawn raises it by respawnHardCurrencyIncrease.
    /// </summary>
    public static int respawnHardCurrencyCost = 1;
    public static int respawnHardCurrencyIncrease = 1;
    [SerializeField]
    private GameObject _sniperNotifierPrefab;
    /// <summary>
    /// These two arrays run parallel to ei, with one notifier per opponent at the same index. They
    /// stay null until AssignEnemy builds them.
    /// </summary>
    private GameObject[] _sniperNotifiersGO;
    private SniperAimNotifier[] _sniperAimNotifiers;
    [SerializeField]
    private GameObject _synchronizationPrefab;
    private GameObject _synchronizationGO;
    [SerializeField]
    private EnemyKilledNotifier _killNotifierPrefab;
    /// <summary>
    /// Makes AssignEnemy's one-time setup run only once. PlayerSeeEnemy and PlayerDontSeeEnemy
    /// ignore RPCs until it is set.
    /// </summary>
    private bool _enemyHasBeenAssigned;
    private bool _isZooming;
    /// <summary>
    /// Set once the match has finished or the local player has dropped out. While set, Update stops
    /// aim tracking, RespawnEnemy does nothing, and the dead popup gets false as its first
    /// argument.
    /// </summary>
    private bool _dontActualizeGameState;
    /// <summary>
    /// Kills since the last local death. Start and DisableLocalPlayer reset it to zero, and
    /// SendKillEvents raises it by one for each kill.
    /// </summary>
    private int comboStatus;
    private PvPSniperAIManager aiManager;
    /// <summary>
    /// Makes DisplaySummary show the rank popup at most once, even though the match end, an app
    /// pause and a disconnect can each call it.
    /// </summary>
    private bool _summaryDisplayed;
    private bool previousPlayerSawEnemyState;

    private PvPSniperMission.PlayerState CurrentPlayer
    {
      get
      {
        return PvPSniperMission.holder.CurrentPlayer;
      }
    }

    /// <summary>
    /// Weapon damage scaled by the weapon's power percentage. For example, damage 4 at power 150
    /// gives 4 × 150 / 100 = 6.
    /// </summary>
    private float _WeaponPower
    {
      get
      {
        return UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeapon.damage * UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeapon.WeaponPower / 100f;
      }
    }

    private void Start()
    {
      base.Start();
      Evt.Dispatch("PvpPlayed");
      this.comboStatus = 0;
      PvPSniperMissionDeathmatchBehaviour.respawnHardCurrencyCost = UserPreferences.PVPRespawnPrice;
      PvPSniperMissionDeathmatchBehaviour.respawnHardCurrencyIncrease = UserPreferences.PVPRespawnPriceIncrement;
      this.aiManager = PvPSniperAIManager.Instance;
      this._dontActualizeGameState = false;
      // The local player starts at 10 HP, the same value that ChangeAliveState and RespawnEnemy
      // restore on respawn.
      UnityHelpers.MonoSingleton<PlayerManager>.instance.playerHealth.Health = 10f;
      List<WeaponItem> objList = UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.EquippedWeaponsInOrder;
      // Sets recoilZoomFactor to 1 on every equipped weapon, in list order, for this mode.
      objList.ForEach((Action<WeaponItem>) (arg =>
      {
        arg.recoilParameters.recoilZoomFactor = 1f;
      }));
      this.ActualizeUIScores();
    }

    private void Update()
    {
      if (Input.GetKeyDown(KeyCode.Space))
      {
        PhotonPlayer[] players = ((IEnumerable<PhotonPlayer>) PhotonNetwork.playerList).ToArray<PhotonPlayer>();
        PhotonNetwork.CloseConnection(Array.Find<PhotonPlayer>(players, (Predicate<PhotonPlayer>) (arg => arg.NickName == "SamplePlayer")));
      }
      if (Input.GetKeyUp(KeyCode.KeypadEnter))
        Evt<string, string>.Dispatch("PlayerTakeBoost", "Player0", "medkit");
      // Per-frame aim tracking runs only once the game has started and until the match state is
      // frozen.
      if (!this._gameStarted || this._dontActualizeGameState)
        return;
      this.CheckAngleToEnemy();
    }

    /// <summary>
    /// Removes the handlers registered outside InitializeBehaviour's matching pair, then destroys
    /// the notifier objects.
    /// </summary>
    protected override void OnDestroy()
    {
      base.OnDestroy();
      EvtBase<EvtDelegate<Enemy, bool>>.Unregister("PLAYER_KILLED_ENEMY", new EvtDelegate<Enemy, bool>(this.PlayerKilledEnemy));
      EvtBase<EvtDelegate<Enemy, bool>>.Unregister("PVP_PLAYER_SHOOTED_ENEMY", new EvtDelegate<Enemy, bool>(this.PlayerShootedEnemy));
      EvtBase<EvtDelegate>.Unregister("SESSION_STARTED", new EvtDelegate(this.AssignEnemy));
      // The notifiers are instantiated with no parent, so they are not destroyed along with this
      // object and have to be removed here one by one.
      if (this._sniperAimNotifiers == null)
        return;
      for (int index = 0; index < this._sniperAimNotifiers.Length; ++index)
      {
        if (this._sniperAimNotifiers != null && !((UnityEngine.Object) this._sniperAimNotifiers[index] == (UnityEngine.Object) null) && !((UnityEngine.Object) this._sniperAimNotifiers[index].gameObject == (UnityEngine.Object) null))
          UnityEngine.Object.DestroyImmediate((UnityEngine.Object) this._sniperAimNotifiers[index].gameObject);
      }
    }

    /// <summary>
    /// Each registration here has a matching Unregister in DestroyBehaviour that uses the same
    /// event name and handler.
    /// </summary>
    public override void InitializeBehaviour()
    {
      EvtBase<EvtDelegate>.Register("PvPSniperMissionDeathmatchBehaviour.Activate", new EvtDelegate(this.OnInitialize));
      EvtBase<EvtDelegate>.Register("ENEMY_WAVE_RESPAWNED", new EvtDelegate(this.AssignEnemy));
      EvtBase<EvtDelegate>.Register("activate_medkit", new EvtDelegate(this.PlayerHealHimself));
      EvtBase<EvtDelegate<GearItem>>.Register("activateBonus", new EvtDelegate<GearItem>(this.PlayerHealHimselfUsingConsumableItem));
      EvtBase<EvtDelegate<int>>.Register("PvPBoostImmortality", new EvtDelegate<int>(this.PlayerTookImmortality));
      EvtBase<EvtDelegate>.Register("CameraZoomController.ZoomEntered", new EvtDelegate(this.ZoomEntered));
      EvtBase<EvtDelegate>.Register("CameraZoomController.ZoomExited", new EvtDelegate(this.ZoomExited));
      EvtBase<EvtDelegate>.Register("UseCrouchButton.PlayerIsCrouching", new EvtDelegate(this.PlayerIsCrouching));
      EvtBase<EvtDelegate>.Register("UseCrouchButton.PlayerIsStandingUp", new EvtDelegate(this.PlayerIsStandingUp));
      EvtBase<EvtDelegate<Enemy, bool>>.Register("PVP_PLAYER_SHOOTED_ENEMY", new EvtDelegate<Enemy, bool>(this.PlayerShootedEnemy));
      EvtBase<EvtDelegate<string, int>>.Register("KillNotificationManager.AddScoreToShow", new EvtDelegate<string, int>(this.ScoreChanged));
    }

    public override void DestroyBehaviour()
    {
      EvtBase<EvtDelegate>.Unregister("PvPSniperMissionDeathmatchBehaviour.Activate", new EvtDelegate(this.OnInitialize));
      EvtBase<EvtDelegate>.Unregister("ENEMY_WAVE_RESPAWNED", new EvtDelegate(this.AssignEnemy));
      EvtBase<EvtDelegate>.Unregister("activate_medkit", new EvtDelegate(this.PlayerHealHimself));
      EvtBase<EvtDelegate<GearItem>>.Unregister("activateBonus", new EvtDelegate<GearItem>(this.PlayerHealHimselfUsingConsumableItem));
      EvtBase<EvtDelegate<int>>.Unregister("PvPBoostImmortality", new EvtDelegate<int>(this.PlayerTookImmortality));
      EvtBase<EvtDelegate>.Unregister("CameraZoomController.ZoomEntered", new EvtDelegate(this.ZoomEntered));
      EvtBase<EvtDelegate>.Unregister("CameraZoomController.ZoomExited", new EvtDelegate(this.ZoomExited));
      EvtBase<EvtDelegate>.Unregister("UseCrouchButton.PlayerIsCrouching", new EvtDelegate(this.PlayerIsCrouching));
      EvtBase<EvtDelegate>.Unregister("UseCrouchButton.PlayerIsStandingUp", new EvtDelegate(this.PlayerIsStandingUp));
      EvtBase<EvtDelegate<Enemy, bool>>.Unregister("PLAYER_KILLED_ENEMY", new EvtDelegate<Enemy, bool>(this.PlayerKilledEnemy));
      EvtBase<EvtDelegate<Enemy, bool>>.Unregister("PVP_PLAYER_SHOOTED_ENEMY", new EvtDelegate<Enemy, bool>(this.PlayerShootedEnemy));
      EvtBase<EvtDelegate<string, int>>.Unregister("KillNotificationManager.AddScoreToShow", new EvtDelegate<string, int>(this.ScoreChanged));
    }

    private void OnInitialize()
    {
      this.gameObject.SetActive(true);
    }

    public override void PlayerShootedEnemy(Enemy enemy, bool headshot)
    {
      if (this.enemyToNumMap == null)
        Debug.LogErrorFormat("EnemyToNumMap has error! Can't register hit on {0}. I exist? {1}", new object[2]
        {
          (object) enemy,
          (object) this
        });
      string enemyID = this.enemyToNumMap[enemy];
      // A headshot multiplies the damage by 2.5. For example, a weapon power of 6 deals 6 on a
      // body shot and 15 on a headshot.
      float damage = this._WeaponPower * (!headshot ? 1f : 2.5f);
      this.view.RPC("PlayerDealtDamage", PhotonTargets.All, new object[5]
      {
        (object) PvPSniperMission.myID,
        (object) enemyID,
        (object) damage,
        (object) headshot,
        (object) UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeapon.itemKey
      });
    }

    /// <summary>
    /// Runs on every client for every hit. Only the client that owns the receiving player applies
    /// the damage to that player's HP; the others just animate.
    /// </summary>
    [PunRPC]
    private void PlayerDealtDamage(string shooterID, string receiverID, float damage, bool headshot, string weaponKey)
    {
      // Hits on AI-controlled players are also passed to the AI manager, on every client.
      if (this.aiManager.IsAI(receiverID))
        this.aiManager.PlayerDealtDamage(shooterID, receiverID, damage, headshot);
      if (receiverID == PvPSniperMission.myID)
      {
        // A dead or immortal local player takes no damage. In that case no HP update is sent
        // either.
        if (!this.CurrentPlayer.IsAlive || this.CurrentPlayer.Immortal)
          return;
        // DealDamage reports whether this hit brought the player's HP to zero. That result decides
        // between the death flow and a plain hit.
        bool killed = PvPSniperMission.holder.DealDamage(receiverID, damage);
        if (killed)
        {
          Debug.LogFormat("Player was killed by {0} with damage {1}", (object) shooterID, (object) damage);
          this.LocalPlayerWasKilled(shooterID, headshot, damage, weaponKey);
        }
        else
        {
          // The directional hit indicator appears only when the shooter is not the opponent the
          // local player is already aiming at. It points at that shooter's scope.
          if (this.CurrentPlayer.isAimingAt != shooterID)
            Evt<Vector3>.Dispatch("ShowHitIndicator", this.ei[this.playerIDToEnemyNum[shooterID]].scope.transform.position);
          this.LocalPlayerWasHitBy(shooterID, damage);
          this.PlayShootingEnemyAnim(this.playerIDToEnemyNum[shooterID]);
        }
      }
      else
      {
        // The hit was on another player, so this client only refreshes the health bars. It also
        // shows the shooter's muzzle flash, unless the shooter is us.
        int receiverEnemyNum = this.playerIDToEnemyNum[receiverID];
        EnemyHealthBarManager.EnemyHealthBarManagerInstance.Update();
        if (!(shooterID != PvPSniperMission.myID))
          return;
        this.PlayShootingEnemyAnim(this.playerIDToEnemyNum[shooterID]);
      }
    }

    /// <summary>
    /// Broadcasts the owner's HP after the hit. Other clients copy the value rather than working it
    /// out again.
    /// </summary>
    private void LocalPlayerWasHitBy(string hitter, float damage)
    {
      this.view.RPC("PlayerReceivedDamage", PhotonTargets.All, new object[4]
      {
        (object) PvPSniperMission.myID,
        (object) hitter,
        (object) this.CurrentPlayer.HP,
        (object) damage
      });
    }

    [PunRPC]
    private void PlayerReceivedDamage(string hittedPlayer, string hitter, float newHP, float damage)
    {
      this.GetPlayerState(hittedPlayer).HP = newHP;
      if (hittedPlayer != PvPSniperMission.myID)
      {
        int index = this.playerIDToEnemyNum[hittedPlayer];
        this.ei[index].enemyScript.currentHp = newHP;
        EnemyHitHelpers.PlayHitAnim(this.ei[index].enemyScript);
      }
      // The local hitter's score goes up through the score notification, which ScoreChanged
      // handles and then broadcasts. Other hitters get the raw damage added locally. A
      // notification value is at least 1: damage 0.4 shows as 1.
      if (hitter == PvPSniperMission.myID)
        Evt<string, int>.Dispatch("KillNotificationManager.AddScoreToShow", "Damage", (int) Mathf.Max(1f, damage));
      else
        this.GetPlayerState(hitter).Score += damage;
      this.ActualizeUIScores();
    }

    /// <summary>
    /// Sends the kill events and the score notifications. Each notification also goes through
    /// ScoreChanged, so for example a revenge kill as the second kill in a row adds 5 + 5 + 2 = 12,
    /// on top of the damage.
    /// </summary>
    private void SendKillEvents(bool headshot, bool revenge)
    {
      Evt.Dispatch("PvpEnemyKilled");
      Evt<WeaponItem, bool>.Dispatch("EnemyKilled", UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeapon, headshot);
      if (headshot)
        Evt.Dispatch("EnemyHeadshotKill");
      Evt<string, int>.Dispatch("KillNotificationManager.AddScoreToShow", "Kill", 5);
      if (headshot)
        Evt<string, int>.Dispatch("KillNotificationManager.AddScoreToShow", "Headshot", 1);
      if (revenge)
        Evt<string, int>.Dispatch("KillNotificationManager.AddScoreToShow", "Revenge", 5);
      // Combo points start with the second kill in a row and equal the streak: the third straight
      // kill adds 3.
      this.comboStatus = this.comboStatus + 1;
      if (this.comboStatus <= 1)
        return;
      Evt<string, int>.Dispatch("KillNotificationManager.AddScoreToShow", "Combo", this.comboStatus);
    }

    private void AgentIsDead(string playerWhoKilled, string enemyID, bool headshot = false)
    {
      this.PlayDieEnemyAnimation(this.playerIDToEnemyNum[enemyID]);
      // Online, the kill feed shows nicknames; in the offline editor test it shows the raw IDs.
      if (!PvPSniperMission.OfflineTestInEditor)
        Evt<string, string, bool>.Dispatch("PlayerKilledPlayer", this.GetPlayerState(playerWhoKilled).nickName, this.GetPlayerState(enemyID).nickName, headshot);
      else
        Evt<string, string, bool>.Dispatch("PlayerKilledPlayer", playerWhoKilled, enemyID, headshot);
      int enemyNum = this.playerIDToEnemyNum[enemyID];
      this.ei[enemyNum].enemyScript.currentHp = 0.0001f;
      if (!PvPSniperMission.OfflineTestInEditor)
        return;
      this.ei[enemyNum].respawnSeq = UnityHelpers.Delayed.Call(11f, (UnityHelpers.Call.Delegate) (() =>
      {
        this.ChangeAliveState(enemyID, true, string.Empty, 0.0f);
        this.ei[enemyNum].respawnSeq = (UnityHelpers.Sequence) null;
      }), (GameObject) null);
    }

    /// <summary>
    /// Called by ChangeAliveState when the local player made the kill. It spawns a fresh kill
    /// notifier from the prefab each time.
    /// </summary>
    public override void PlayerKilledEnemy(Enemy enemy, bool revenge)
    {
      EnemyKilledNotifier killedNotifier = UnityEngine.Object.Instantiate<EnemyKilledNotifier>(this._killNotifierPrefab);
    }

    [PunRPC]
    public override void PlayerKilledEnemy(string senderID, string killedID, bool headshot)
    {
    }

    private void RespawnEnemy(string enemyID)
    {
      if (this._dontActualizeGameState)
        return;
      int index = this.playerIDToEnemyNum[enemyID];
      this.ei[index].enemy.transform.position = this.FindNewPosition(index);
      this.ei[index].enemy.transform.LookAt(this.player.transform.position);
      this.PlayStandingAnimation(index, true);
      UnityHelpers.Delayed.Call(3f, (UnityHelpers.Call.Delegate) (() =>
      {
        this.ei[index].enemyScript.alive = true;
        this.ei[index].enemyScript.currentHp = 10f;
        this.GetPlayerState(enemyID).HP = 10f;
      }), (GameObject) null);
      Debug.LogFormat("<color=white>Respawning {0}. His position as enemyNum is {1}. Holder's name is {2}</color>", new object[3]
      {
        (object) enemyID,
        (object) index,
        (object) this.GetPlayerState(enemyID).nickName
      });
    }

    private Vector3 FindNewPosition(int enemyNum)
    {
      // The list starts as 0..n−1, one entry per path. Each used path's slot is then overwritten
      // with −1.
      List<int> possibleSpawn = Enumerable.Range(0, this._enemyPaths.Length).ToList<int>();
      foreach (int spawnUsed in this.GetUsedSpawnPositions())
        possibleSpawn[spawnUsed] = -1;
      // The values that remain are free path indices. Each still sits at its own index, so mapping
      // through the list gives back the same index. For example, with 4 paths and paths 1 and 3
      // used, the list is [0, −1, 2, −1] and the candidates are {0, 2}.
      IEnumerable<int> source = possibleSpawn.Where<int>((Func<int, bool>) (i => i != -1));
      possibleSpawn = source.Select<int, int>((Func<int, int>) (i => possibleSpawn[i])).ToList<int>();
      int index1 = possibleSpawn[UnityEngine.Random.Range(0, possibleSpawn.Count)];
      this.RegisterSpawnUsed(enemyNum, index1);
      this.ei[enemyNum].enemyScript.enemyPath = this._enemyPaths[index1];
      this.ei[enemyNum].usedPath = index1;
      return this._enemyPaths[index1].Points[0].Position;
    }

    /// <summary>
    /// The death is broadcast first so that every client, this one included, records the killer and
    /// updates revenge state before the local player is shut down.
    /// </summary>
    public override void LocalPlayerWasKilled(string killedBy, bool headshot, float damage, string weaponKey)
    {
      this.view.RPC("ChangeAliveState", PhotonTargets.All, new object[4]
      {
        (object) PvPSniperMission.myID,
        (object) false,
        (object) killedBy,
        (object) damage
      });
      this.ActualizePlayerVisibility();
      this.HideNotifiers();
      this.DisableLocalPlayer(killedBy, headshot, weaponKey);
    }

    /// <summary>
    /// Freezes the dead local player at once. After 0.5 seconds it pauses play and opens the death
    /// popup with the ordered results, the killer's nickname and the weapon.
    /// </summary>
    private void DisableLocalPlayer(string killedBy, bool headshot, string weaponKey)
    {
      this.comboStatus = 0;
      UnityHelpers.MonoSingleton<PlayerManager>.instance.cameraController.playerDies(false);
      UnityHelpers.MonoSingleton<PlayerManager>.instance.cameraController.LockUserControlls();
      UnityHelpers.MonoSingleton<PlayerManager>.instance.cameraController.StopPlayer();
      Evt<float>.Dispatch("CurrentHealthForBloodSplatter", 0.01f);
      Evt.Dispatch("BoostItemDisplay.LOCK_BOOSTS");
      UnityHelpers.Delayed.Call(0.5f, (UnityHelpers.Call.Delegate) (() =>
      {
        UnityHelpers.MonoSingleton<PlayerManager>.instance.Pause(false);
        Evt.Dispatch("UseCrouchButton.ResetPlayerstate");
        Evt.Dispatch("EnemyKillWithoutHeadshot");
        PopupLoader.Instance.GetPopup<PvPPlayerIsDeadDeathmatchPopup>((PopupLoader.PopupDelegate<PvPPlayerIsDeadDeathmatchPopup>) (onFound =>
        {
          PvPSniperMission.ResultEntry[] orderedResults = this.GetOrderedResults();
          onFound.SetData(!this._dontActualizeGameState, orderedResults, this.GetPlayerState(killedBy).nickName, weaponKey);
          onFound.SetRespawnAction((PvPPlayerIsDeadDeathmatchPopup.OnRespawnBtnClicked) (() =>
          {
            // An instant respawn needs enough hard currency; without it, the click does nothing.
            if (UserPreferences.HardCurrency < PvPSniperMissionDeathmatchBehaviour.respawnHardCurrencyCost)
              return;
            UserPreferences.HardCurrency -= PvPSniperMissionDeathmatchBehaviour.respawnHardCurrencyCost;
            Evt<bool, int>.Dispatch("GameAnalytics.PvPInstantRespawn", false, PvPSniperMissionDeathmatchBehaviour.respawnHardCurrencyCost);
            // Each paid respawn costs more than the last. With cost 1 and increase 1, the first
            // costs 1, the second 2 and the third 3.
            PvPSniperMissionDeathmatchBehaviour.respawnHardCurrencyCost += PvPSniperMissionDeathmatchBehaviour.respawnHardCurrencyIncrease;
            this.RespawnLocalPlayer();
          }));
          // When the popup's countdown runs out, the player respawns for free.
          onFound.SetOnCountdownFinishedAction((PvPPlayerIsDeadDeathmatchPopup.OnCountdownFinished) (() => this.RespawnLocalPlayer()));
        }), null);
      }), (GameObject) null);
    }

    /// <summary>
    /// Announces the local player alive again. It reloads, revives the camera, unlocks controls and
    /// resumes play after 0.5 seconds, and resets zoom, crouch, boosts and the dead popup.
    /// </summary>
    private void RespawnLocalPlayer()
    {
      this.view.RPC("ChangeAliveState", PhotonTargets.All, new object[4]
      {
        (object) PvPSniperMission.myID,
        (object) true,
        (object) string.Empty,
        (object) 0.0f
      });
      UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.ReloadImmediately();
      UnityHelpers.MonoSingleton<PlayerManager>.instance.cameraController.revivePlayer();
      UnityHelpers.MonoSingleton<PlayerManager>.instance.cameraController.playerDead = false;
      UnityHelpers.Delayed.Call(0.5f, new UnityHelpers.Call.Delegate(UnityHelpers.MonoSingleton<PlayerManager>.instance.cameraController.UnlockUserControlls), (GameObject) null);
      float delay = 0.5f;
      UnityHelpers.Delayed.Call(delay, (UnityHelpers.Call.Delegate) (() => UnityHelpers.MonoSingleton<PlayerManager>.instance.Resume(false)), (GameObject) null);
      Evt.Dispatch("ZoomSlider.Unzoom");
      Evt.Dispatch("UseCrouchButton.ResetPlayerstate");
      Evt.Dispatch("BoostItemDisplay.UNLOCK_BOOSTS");
      PopupLoader.Instance.UnloadPopup<PvPPlayerIsDeadDeathmatchPopup>();
    }

    /// <summary>
    /// Runs on every client for each death or respawn, with senderID naming the player whose state
    /// changes. killedBy and damage matter only for deaths.
    /// </summary>
    [PunRPC]
    protected void ChangeAliveState(string senderID, bool newValue, string killedBy = "", float damage = 0.0f)
    {
      this.aiManager.ChangeAliveState(senderID, newValue, killedBy);
      if (newValue)
      {
        this.GetPlayerState(senderID).HP = 10f;
        // Only the respawned player's own client sends immortality on and, 3 seconds later, off,
        // so the change reaches every client once.
        if (senderID == PvPSniperMission.myID)
        {
          this.view.RPC("ChangeImmortality", PhotonTargets.All, new object[2]
          {
            (object) PvPSniperMission.myID,
            (object) true
          });
          UnityHelpers.Delayed.Call(3f, (UnityHelpers.Call.Delegate) (() => this.view.RPC("ChangeImmortality", PhotonTargets.All, new object[2]
          {
            (object) PvPSniperMission.myID,
            (object) false
          })), (GameObject) null);
        }
      }
      else
      {
        // The previous killer is read before it is overwritten, so the revenge icon can be moved
        // from that player to the new killer.
        string lastKilledBy = this.GetPlayerState(senderID).lastKilledBy;
        this.GetPlayerState(senderID).lastKilledBy = killedBy;
        this.GetPlayerState(senderID).HP = 0.0f;
        if (killedBy == PvPSniperMission.myID)
        {
          int killedEnemyNum = this.playerIDToEnemyNum[senderID];
          // A kill counts as revenge when the victim was the last player to kill us. For example,
          // B kills us, so our lastKilledBy is B; when we later kill B, revenge is true and earns
          // 5 extra points.
          bool revenge = this.CurrentPlayer.lastKilledBy == senderID;
          ScoreManager.Instance.PvPEnemyKill();
          Evt<string, int>.Dispatch("KillNotificationManager.AddScoreToShow", "Damage", (int) Mathf.Max(1f, damage));
          this.SendKillEvents(false, revenge);
          this.PlayerKilledEnemy(this.ei[killedEnemyNum].enemyScript, revenge);
          if (revenge)
          {
            this.CurrentPlayer.lastKilledBy = string.Empty;
            int index = this.playerIDToEnemyNum[senderID];
            this.ei[index].enemyHealthbar.SetRevengeIconAttached(false);
          }
        }
        if (senderID != PvPSniperMission.myID)
        {
          this.EnemyKilledEnemy(killedBy, senderID, false);
        }
        else
        {
          ScoreManager.Instance.PvPPlayerDied();
          if (this.playerIDToEnemyNum.ContainsKey(lastKilledBy))
          {
            int index = this.playerIDToEnemyNum[lastKilledBy];
            this.ei[index].enemyHealthbar.SetRevengeIconAttached(false);
          }
          if (this.playerIDToEnemyNum.ContainsKey(killedBy))
          {
            int index = this.playerIDToEnemyNum[killedBy];
            this.ei[index].enemyHealthbar.SetRevengeIconAttached(true);
          }
        }
      }
      if (!(senderID != PvPSniperMission.myID) || !newValue)
        return;
      this.RespawnEnemy(senderID);
      int index1 = this.playerIDToEnemyNum[senderID];
      if (this.ei[index1].respawnSeq == null)
        return;
      this.ei[index1].respawnSeq.Abort();
      this.ei[index1].respawnSeq = (UnityHelpers.Sequence) null;
    }

    private void EnemyKilledEnemy(string enemyWhoKilled, string enemyWhoWasKilled, bool headshot)
    {
      this.AgentIsDead(enemyWhoKilled, enemyWhoWasKilled, headshot);
    }

    /// <summary>
    /// Every score notification (damage, kill, headshot, revenge, combo) adds its value to the
    /// local score, and the new total is broadcast.
    /// </summary>
    private void ScoreChanged(string reason, int value)
    {
      this.CurrentPlayer.Score += (float) value;
      this.SendNewScore();
    }

    /// <summary>
    /// Sends the absolute total rather than the increment. Receivers overwrite the stored score
    /// instead of adding to it.
    /// </summary>
    private void SendNewScore()
    {
      this.view.RPC("ChangeScore", PhotonTargets.All, new object[2]
      {
        (object) PvPSniperMission.myID,
        (object) this.CurrentPlayer.Score
      });
    }

    /// <summary>
    /// Others are told through the RPC, while the local heal is applied directly below. As a
    /// result, this client does not heal twice.
    /// </summary>
    private void PlayerHealHimself()
    {
      this.view.RPC("PlayerHealedHimself", PhotonTargets.Others, new object[1]
      {
        (object) PvPSniperMission.myID
      });
      PvPSniperMission.holder.HealPlayer(PvPSniperMission.myID);
    }

    /// <summary>
    /// Of all consumable items, only the one keyed "medkit" triggers a heal.
    /// </summary>
    private void PlayerHealHimselfUsingConsumableItem(GearItem item)
    {
      if (!(item.itemKey == "medkit"))
        return;
      this.PlayerHealHimself();
    }

    [PunRPC]
    private void PlayerHealedHimself(string playerID)
    {
      PvPSniperMission.holder.HealPlayer(playerID);
      int index = this.playerIDToEnemyNum[playerID];
      this.ei[index].enemyScript.currentHp = this.GetPlayerState(playerID).HP;
    }

    /// <summary>
    /// Grants immortality for time seconds by broadcasting it on, then off again after the delay.
    /// Without a view, nothing is sent.
    /// </summary>
    private void PlayerTookImmortality(int time)
    {
      if (!((UnityEngine.Object) this.view != (UnityEngine.Object) null))
        return;
      this.view.RPC("ChangeImmortality", PhotonTargets.All, new object[2]
      {
        (object) PvPSniperMission.myID,
        (object) true
      });
      UnityHelpers.Delayed.Call((float) time, (UnityHelpers.Call.Delegate) (() => this.view.RPC("ChangeImmortality", PhotonTargets.All, new object[2]
      {
        (object) PvPSniperMission.myID,
        (object) false
      })), (GameObject) null);
    }

    /// <summary>
    /// Records whom senderID is aiming at, on every client. While the local player is dead, or
    /// before setup, the RPC is ignored. If the target is us, the aim notifiers are refreshed;
    /// otherwise the AI manager is told.
    /// </summary>
    [PunRPC]
    public override void PlayerSeeEnemy(string senderID, string receiverID)
    {
      if (!this._enemyHasBeenAssigned || !this.CurrentPlayer.IsAlive)
        return;
      this.GetPlayerState(senderID).isAimingAt = receiverID;
      if (receiverID == PvPSniperMission.myID)
        this.EnemySeeLocalPlayer(senderID);
      else
        this.aiManager.PlayerSeeEnemy(senderID, receiverID);
    }

    /// <summary>
    /// Clears senderID's aim target. The notifiers are refreshed only when that target had been the
    /// local player.
    /// </summary>
    [PunRPC]
    public override void PlayerDontSeeEnemy(string senderID)
    {
      if (!this._enemyHasBeenAssigned)
        return;
      string isAimingAt = this.GetPlayerState(senderID).isAimingAt;
      this.GetPlayerState(senderID).isAimingAt = string.Empty;
      if (!(isAimingAt == PvPSniperMission.myID))
        return;
      this.EnemyDontSeeLocalPlayer(senderID);
    }

    public override void EnemySeeLocalPlayer(string enemyID)
    {
      this.ActualizePlayerVisibility();
    }

    public override void EnemyDontSeeLocalPlayer(string enemyID)
    {
      this.ActualizePlayerVisibility();
    }

    /// <summary>
    /// Records the zoom state and refreshes the notifiers.
    /// </summary>
    private void ZoomEntered()
    {
      this._isZooming = true;
      this.ActualizePlayerVisibility();
    }

    private void ZoomExited()
    {
      this._isZooming = false;
      this.ActualizePlayerVisibility();
    }

    /// <summary>
    /// The flag sent is isGonnaStand, so standing sends true and crouching sends false.
    /// </summary>
    private void PlayerIsStandingUp()
    {
      if (!(bool) ((UnityEngine.Object) this.view))
        return;
      this.view.RPC("ChangeCrouchState", PhotonTargets.All, new object[2]
      {
        (object) PvPSniperMission.myID,
        (object) true
      });
    }

    private void PlayerIsCrouching()
    {
      if (!(bool) ((UnityEngine.Object) this.view))
        return;
      this.view.RPC("ChangeCrouchState", PhotonTargets.All, new object[2]
      {
        (object) PvPSniperMission.myID,
        (object) false
      });
      // A crouching player cannot aim at anyone, so any current target is dropped at once.
      if (!(this.CurrentPlayer.isAimingAt != string.Empty))
        return;
      this.SendPlayerDontSeeEnemy();
    }

    [PunRPC]
    private void ChangeCrouchState(string player, bool isGonnaStand)
    {
      this.GetPlayerState(player).IsCrouching = !isGonnaStand;
      if (player == PvPSniperMission.myID)
        return;
      int enemyNum = this.playerIDToEnemyNum[player];
      if (isGonnaStand)
        this.PlayStandingAnimation(enemyNum, false);
      else
        this.PlayCrouchingAnimation(enemyNum);
    }

    private void SendPlayerSeeEnemyInfo(string playerID, string targetID)
    {
      this.view.RPC("PlayerSeeEnemy", PhotonTargets.All, new object[2]
      {
        (object) playerID,
        (object) targetID
      });
    }

    private void SendPlayerDontSeeEnemy()
    {
      this.view.RPC("PlayerDontSeeEnemy", PhotonTargets.All, new object[1]
      {
        (object) PvPSniperMission.myID
      });
    }

    /// <summary>
    /// Runs each frame to work out which opponent the local player's view points at. An RPC is sent
    /// only when the target changes.
    /// </summary>
    private void CheckAngleToEnemy()
    {
      if (!this._gameStarted || this.ei == null || this.ei.Length <= 0)
        return;
      // While crouched, the local player targets nobody.
      if (this.CurrentPlayer.IsCrouching)
      {
        if (this.CurrentPlayer.isAimingAt != string.Empty)
          this.SendPlayerDontSeeEnemy();
        this.ActualizePlayerVisibility();
        return;
      }
      // Opponents are checked in ei order, and the first live match within the angle wins. For
      // example, an opponent 5° off centre becomes the target, while one at 10° does not.
      for (int index = 0; index < this.ei.Length; ++index)
      {
        if ((UnityEngine.Object) this.ei[index].enemy == (UnityEngine.Object) null)
          return;
        // Crouching opponents cannot be targeted. If one was our target, the aim is dropped.
        if (this.ei[index].state.IsCrouching)
        {
          if (this.CurrentPlayer.isAimingAt == this.ei[index].state.userID)
          {
            this.SendPlayerDontSeeEnemy();
            this.ActualizePlayerVisibility();
          }
          continue;
        }
        float angle = Vector3.Angle(this.player.transform.forward, (this.ei[index].enemy.transform.position - this.player.transform.position).normalized);
        if (angle < SCOPE_NOTIFICATION_MAX_ANGLE)
        {
          if (this.CurrentPlayer.isAimingAt != this.ei[index].enemyID)
          {
            this.SendPlayerSeeEnemyInfo(PvPSniperMission.myID, this.ei[index].enemyID);
            this.ActualizePlayerVisibility();
          }
          return;
        }
      }
      // No opponent lies within the angle, so any previous target is cleared.
      if (!(this.CurrentPlayer.isAimingAt != string.Empty))
        return;
      this.SendPlayerDontSeeEnemy();
      this.ActualizePlayerVisibility();
    }

    /// <summary>
    /// Shows the notifier for each living opponent whose state says it is aiming at the local
    /// player and hides the rest. This relies on the notifier array having the same length as ei.
    /// </summary>
    private void ActualizePlayerVisibility()
    {
      for (int index = 0; index < this.ei.Length; ++index)
      {
        if (this.ei[index].state.IsAimingAtLocalPlayer && this.ei[index].state.IsAlive)
          this._sniperAimNotifiers[index].EnableNotifier();
        else
          this._sniperAimNotifiers[index].DisableNotifier();
      }
    }

    protected void AssignEnemy()
    {
      if (!this._enemyHasBeenAssigned)
      {
        base.AssignEnemy();
        this.StartCounting();
        this._sniperNotifiersGO = new GameObject[this.ei.Length];
        this._sniperAimNotifiers = new SniperAimNotifier[this.ei.Length];
        for (int index = 0; index < this.ei.Length; ++index)
        {
          this._sniperNotifiersGO[index] = UnityEngine.Object.Instantiate<GameObject>(this._sniperNotifierPrefab, (Transform) null, true);
          this._sniperAimNotifiers[index] = this._sniperNotifiersGO[index].GetComponent<SniperAimNotifier>();
          this._sniperAimNotifiers[index].SetTarget(this.ei[index].scope.transform.gameObject);
          this.PlayIdleEnemyAnimation(index);
        }
        this._enemyHasBeenAssigned = true;
        // Only the host runs the AI and boost spawning.
        if (this.IsHost)
        {
          this.aiManager.StartAI();
          Evt.Dispatch("PvPBoostManager.StartBoosting");
        }
        GameObject gameObject = GameObject.Find("KnifeButton");
        if ((UnityEngine.Object) gameObject != (UnityEngine.Object) null)
          gameObject.SetActive(false);
      }
      this.ActualizeUIScores();
    }

    /// <summary>
    /// Hands the synced countdown OnMatchFinished as its callback for when time runs out.
    /// </summary>
    private void StartCounting()
    {
      Evt<Action>.Dispatch("PvPSyncedTimeCounter.StartCountdown", new Action(this.OnMatchFinished));
    }

    /// <summary>
    /// Freezes the match: game state updates stop, the player is paused and locked, the HUD, AI,
    /// boosts, notifiers and dead popup are shut down, and the results are shown.
    /// </summary>
    private void OnMatchFinished()
    {
      Evt.Dispatch("PvPSyncedTimeCounter.StopCountown");
      this._dontActualizeGameState = true;
      UnityHelpers.MonoSingleton<PlayerManager>.instance.Pause(false);
      UnityHelpers.MonoSingleton<PlayerManager>.instance.cameraController.LockUserControlls();
      UIManager.Instance.HideHUD();
      PvPSniperAIManager.Instance.DisableAI();
      Evt.Dispatch("PvPBoostManager.StopBoosting");
      this.HideNotifiers();
      this.HidePlayerIsDeadPopup();
      this.DisplayResultPopup();
      float delay = 10f;
      UnityHelpers.Delayed.Call(delay, (UnityHelpers.Call.Delegate) (() => {}), (GameObject) null);
    }

    /// <summary>
    /// Finds the local player's place, by name, in the ordered results, then converts it to rank
    /// points for the summary.
    /// </summary>
    private int GetScoresToAdd(float scoreMultiplier = 1f)
    {
      PvPSniperMission.ResultEntry[] orderedResults = this.GetOrderedResults();
      string[] names = ((IEnumerable<PvPSniperMission.ResultEntry>) orderedResults).Select<PvPSniperMission.ResultEntry, string>((Func<PvPSniperMission.ResultEntry, string>) (arg => arg.name)).ToArray<string>();
      int place;
      int playerRankPoints;
      // Outside the editor, the Photon player name is searched. In the editor, a fixed name is
      // searched instead.
      if (!Application.isEditor)
      {
        playerRankPoints = PhotonMultiplayerManager.Instance.GetPlayerPvpRankPoints(PhotonNetwork.playerName);
        place = Array.IndexOf<string>(names, PhotonNetwork.playerName);
      }
      else
      {
        playerRankPoints = PhotonMultiplayerManager.Instance.GetPlayerPvpRankPoints(PhotonNetwork.playerName);
        place = Array.IndexOf<string>(names, "Editoriauke");
      }
      return this.GetScoreForPlace(playerRankPoints, place, scoreMultiplier);
    }

    /// <summary>
    /// Rank points for a finishing place: the rank table's points for that place, plus a share of
    /// the total score, times the multiplier and truncated.
    /// </summary>
    private int GetScoreForPlace(int playerPvpRankPoints, int place = 0, float scoreMultiplier = 1f)
    {
      PvPSniperMission.ResultEntry[] orderedResults = this.GetOrderedResults();
      int[] scores = ((IEnumerable<PvPSniperMission.ResultEntry>) orderedResults).Select<PvPSniperMission.ResultEntry, int>((Func<PvPSniperMission.ResultEntry, int>) (arg => arg.score)).ToArray<int>();
      // Entries with score −1 (a local player who dropped out) do not count as players.
      int playerCount = ((IEnumerable<int>) scores).Where<int>((Func<int, bool>) (arg => arg != -1)).Count<int>();
      int placePoints = 0;
      if (playerCount == 4)
        placePoints = PvPRankManager.Instance.GetRankForPoints(playerPvpRankPoints).pointsPerPlaces[place];
      // With 3 players, places are mapped onto the four-entry table: 2nd place gets entries 1 and
      // 2 added together, and 3rd place gets entry 3.
      if (playerCount == 3)
      {
        if (place == 0)
          placePoints = PvPRankManager.Instance.GetRankForPoints(playerPvpRankPoints).pointsPerPlaces[0];
        else if (place == 1)
          placePoints = PvPRankManager.Instance.GetRankForPoints(playerPvpRankPoints).pointsPerPlaces[1] + PvPRankManager.Instance.GetRankForPoints(playerPvpRankPoints).pointsPerPlaces[2];
        else
          placePoints = PvPRankManager.Instance.GetRankForPoints(playerPvpRankPoints).pointsPerPlaces[3];
      }
      // With 2 players, the winner gets entry 0 and the loser gets entry 3.
      if (playerCount == 2)
        placePoints = place != 0 ? PvPRankManager.Instance.GetRankForPoints(playerPvpRankPoints).pointsPerPlaces[3] : PvPRankManager.Instance.GetRankForPoints(playerPvpRankPoints).pointsPerPlaces[0];
      int scoreShare = 0;
      int totalScore = ((IEnumerable<int>) scores).Sum();
      // The score share uses integer division. For example, with scores [30, 20, 10, 0], place 1
      // gets 10 × 20 / 60 = 3.
      if (totalScore > 0)
        scoreShare = 10 * scores[place] / totalScore;
      int points = placePoints + scoreShare;
      return (int) ((double) points * (double) scoreMultiplier);
    }

    /// <summary>
    /// Shows the rank summary before disconnecting from Photon.
    /// </summary>
    private void ExitMultiplayer()
    {
      this.DisplaySummary(this.GetScoresToAdd(1f));
      PhotonNetwork.Disconnect();
    }

    private void DisplaySummary(int poinstToAdd)
    {
      if (this._summaryDisplayed)
        return;
      this._summaryDisplayed = true;
      PvPRank currentRankData = PvPRankManager.Instance.GetCurrentRankData();
      PopupLoader.Instance.GetPopup<PvPRankProgressPopup>((PopupLoader.PopupDelegate<PvPRankProgressPopup>) (onFound => onFound.SetData(poinstToAdd, currentRankData.goldPerMatch, currentRankData.eaglePerMatch)), null);
    }

    /// <summary>
    /// Shows the connection-lost message. A confirm click loads the main menu and hides the three
    /// match popups.
    /// </summary>
    private void DisplayConnectionLostPopup(bool shallGivePenalty = false)
    {
      PopupLoader.Instance.GetPopup<ConfirmMonit>((PopupLoader.PopupDelegate<ConfirmMonit>) (confirmMonit =>
      {
        string text = Localization.Get("internetconnectionhasbeenlost", true);
        // With a penalty, the last pointsPerPlaces entry of the current rank is added to PvPScore
        // and shown in red in the message.
        if (shallGivePenalty)
        {
          text = text + Environment.NewLine + Environment.NewLine + Localization.Get("deserterpenalty", true) + ": [b][FF0000]" + (object) PvPRankManager.Instance.GetCurrentRankData().pointsPerPlaces.Last<int>() + "[-][/b] " + Localization.Get("medalsderiv", true).ToUpper();
          UserPreferences.PvPScore += PvPRankManager.Instance.GetCurrentRankData().pointsPerPlaces.Last<int>();
        }
        confirmMonit.Show(Localization.Get("downloadnointernetheader", true), text, false);
                confirmMonit.onConfirmClick = (Action<GameObject>)(go =>
                {
                    SceneLoader.Instance.LoadMainMenu("worldView", true);
                    PopupLoader.Instance.HidePopup<PvPDeathmatchFinishedPopup>(null);
                    PopupLoader.Instance.HidePopup<PvPPlayerIsDeadDeathmatchPopup>(null);
                    PopupLoader.Instance.HidePopup<PvPRankProgressPopup>(null);
                });
      }), null);
    }

    /// <summary>
    /// Ends the match's presentation: it silences the PvP audio, reports the finish to analytics,
    /// and opens the results popup with medals for every player.
    /// </summary>
    private void DisplayResultPopup()
    {
      if ((bool) ((UnityEngine.Object) UnityHelpers.MonoSingleton<PersistentAssets>.instance.pvpAudioMixer))
        UnityHelpers.MonoSingleton<PersistentAssets>.instance.pvpAudioMixer.FindSnapshot("Silent").TransitionTo(0.5f);
      PvPRank currentRankData = PvPRankManager.Instance.GetCurrentRankData();
      PvPSniperMission.ResultEntry[] orderedResults = this.GetOrderedResults();
      string[] playerNames = ((IEnumerable<PvPSniperMission.ResultEntry>) orderedResults).Select<PvPSniperMission.ResultEntry, string>((Func<PvPSniperMission.ResultEntry, string>) (arg => arg.name)).ToArray<string>();
      string localPlayerName = Application.isEditor ? "Editoriauke" : PhotonNetwork.playerName;
      // Places reported to analytics are 1-based: 1 means first.
      int position = Array.IndexOf<string>(playerNames, localPlayerName) + 1;
      VirtualGoodsPack pack = new VirtualGoodsPack();
      pack.SoftCurrency = currentRankData.goldPerMatch;
      pack.HardCurrency = currentRankData.eaglePerMatch;
      int pvpKillCount = ScoreManager.Instance.PvPKillCount;
      int pvpDeathCount = ScoreManager.Instance.PvPDeathCount;
      Evt<VirtualGoodsPack, int, int, int>.Dispatch("GameAnalytics.PvPMissionFinished", pack, position, pvpKillCount, pvpDeathCount);
      // The results are rebuilt inside the callback, so the popup gets the state as it stands when
      // it opens.
      PopupLoader.Instance.GetPopup<PvPDeathmatchFinishedPopup>((PopupLoader.PopupDelegate<PvPDeathmatchFinishedPopup>) (onFound =>
      {
        PvPSniperMission.ResultEntry[] results = this.GetOrderedResults();
        for (int index = 0; index < results.Length; ++index)
        {
          int playerRankPoints = PhotonMultiplayerManager.Instance.GetPlayerPvpRankPoints(results[index].name);
          // Each player's medals come from their own rank points and their index in the ordered
          // results.
          results[index].medals = this.GetScoreForPlace(playerRankPoints, index, 1f);
        }
        string[] names = ((IEnumerable<PvPSniperMission.ResultEntry>) results).Select<PvPSniperMission.ResultEntry, string>((Func<PvPSniperMission.ResultEntry, string>) (e => e.name)).ToArray<string>();
        int[] scores = ((IEnumerable<PvPSniperMission.ResultEntry>) results).Select<PvPSniperMission.ResultEntry, int>((Func<PvPSniperMission.ResultEntry, int>) (e => e.score)).ToArray<int>();
        string[] countries = ((IEnumerable<PvPSniperMission.ResultEntry>) results).Select<PvPSniperMission.ResultEntry, string>((Func<PvPSniperMission.ResultEntry, string>) (e => e.country)).ToArray<string>();
        WeaponItem[] primaryWeapons = ((IEnumerable<PvPSniperMission.ResultEntry>) results).Select<PvPSniperMission.ResultEntry, WeaponItem>((Func<PvPSniperMission.ResultEntry, WeaponItem>) (e => e.primaryWeapon)).ToArray<WeaponItem>();
        string[] primarySkinsKeys = ((IEnumerable<PvPSniperMission.ResultEntry>) results).Select<PvPSniperMission.ResultEntry, string>((Func<PvPSniperMission.ResultEntry, string>) (e => e.primaryWeaponSkinKey)).ToArray<string>();
        string nickName = this.CurrentPlayer.nickName;
        int[] medals = ((IEnumerable<PvPSniperMission.ResultEntry>) results).Select<PvPSniperMission.ResultEntry, int>((Func<PvPSniperMission.ResultEntry, int>) (e => e.medals)).ToArray<int>();
        onFound.SetData(names, scores, countries, primaryWeapons, primarySkinsKeys, nickName, medals);
        onFound.SetOnClickAction((Action) (() =>
        {
          PopupLoader.Instance.UnloadPopup<PvPDeathmatchFinishedPopup>();
          this.ExitMultiplayer();
        }));
        // A win is counted only when the local player's nickname heads the ordered results.
        if (results[0].name == this.CurrentPlayer.nickName)
          ++UserPreferences.PvPSniperWonAmount;
      }), null);
    }

    private void HidePlayerIsDeadPopup()
    {
      Evt.Dispatch("PvPPlayerIsDeadDeathmatchPopup.PlayerIsDeadIsNotVisible");
    }

    /// <summary>
    /// Iterates _sniperAimNotifiers, so AssignEnemy must have built it before this is called.
    /// </summary>
    private void HideNotifiers()
    {
      Evt.Dispatch("HideNotifier");
      foreach (SniperAimNotifier sniperAimNotifier in this._sniperAimNotifiers)
        sniperAimNotifier.DisableNotifier();
    }

    public override void PlayerMissedEnemy(Enemy enemy)
    {
    }

    private void PlayShootingEnemyAnim(int enemyNum)
    {
      if (!this.ei[enemyNum].state.IsAlive)
        return;
      this.ei[enemyNum].enemyShooting.ShowMuzzleFlash();
    }

    /// <summary>
    /// The death animation starts only from the idle or specialAction moving states; from any other
    /// state, nothing changes.
    /// </summary>
    private void PlayDieEnemyAnimation(int enemyNum)
    {
      if (!(this.ei[enemyNum].animations.stateMoving == "idle") && !(this.ei[enemyNum].animations.stateMoving == "specialAction"))
        return;
      this.ei[enemyNum].animations.stateMoving = "die";
      this.ei[enemyNum].animations.SetCurrentLengthDefault();
      this.ei[enemyNum].animations.SetCurrentAnim(0.3f, false, false, false);
    }

    private void PlayIdleEnemyAnimation(int enemyNum)
    {
      if (!this.ei[enemyNum].state.IsAlive)
        return;
      this.ei[enemyNum].animations.stateMoving = "specialAction";
      this.ei[enemyNum].animations.SetCurrentLengthDefault();
      this.ei[enemyNum].animations.SetCurrentAnim(0.3f, false, false, false);
      this.ei[enemyNum].animations.statePosture = "stand";
      this.ei[enemyNum].animations.SetCurrentLengthDefault();
      this.ei[enemyNum].animations.SetCurrentAnim(0.3f, false, false, false);
      this.ei[enemyNum].animations.stateAction = "scope";
      this.ei[enemyNum].animations.SetCurrentLengthDefault();
      this.ei[enemyNum].animations.SetCurrentAnim(0.3f, false, false, false);
    }

    /// <summary>
    /// Same steps as the idle pose, but with the posture set to "lie" for a crouching opponent.
    /// </summary>
    private void PlayCrouchingAnimation(int enemyNum)
    {
      if (!this.ei[enemyNum].state.IsAlive)
        return;
      this.ei[enemyNum].animations.statePosture = "lie";
      this.ei[enemyNum].animations.SetCurrentLengthDefault();
      this.ei[enemyNum].animations.SetCurrentAnim(0.3f, false, false, false);
      this.ei[enemyNum].animations.stateMoving = "specialAction";
      this.ei[enemyNum].animations.SetCurrentLengthDefault();
      this.ei[enemyNum].animations.SetCurrentAnim(0.3f, false, false, false);
      this.ei[enemyNum].animations.stateAction = "scope";
      this.ei[enemyNum].animations.SetCurrentLengthDefault();
      this.ei[enemyNum].animations.SetCurrentAnim(0.3f, false, false, false);
    }

    private void PlayStandingAnimation(int enemyNum, bool forcedOccur = false)
    {
      if (!this.ei[enemyNum].state.IsAlive && !forcedOccur)
        return;
      this.ei[enemyNum].animations.stateMoving = "specialAction";
      this.ei[enemyNum].animations.SetCurrentLengthDefault();
      this.ei[enemyNum].animations.SetCurrentAnim(0.3f, false, false, false);
      this.ei[enemyNum].animations.statePosture = "stand";
      this.ei[enemyNum].animations.SetCurrentLengthDefault();
      this.ei[enemyNum].animations.SetCurrentAnim(0.3f, false, false, false);
      this.ei[enemyNum].animations.stateAction = "scope";
      this.ei[enemyNum].animations.SetCurrentLengthDefault();
      this.ei[enemyNum].animations.SetCurrentAnim(0.3f, false, false, false);
    }

    /// <summary>
    /// On pause only, not on resume, the local player leaves the match: Photon disconnects with a
    /// reason, and the HUD and dead popup close.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
      if (!pause)
        return;
      this.pmm.SetDisconnectedReason("App lost focus");
      PhotonNetwork.Disconnect();
      UIManager.Instance.HideHUD();
      UnityHelpers.MonoSingleton<PlayerManager>.instance.cameraController.playerDies(false);
      PopupLoader.Instance.UnloadPopup<PvPPlayerIsDeadDeathmatchPopup>();
      PvPSyncedTimeCounter instance = UnityEngine.Object.FindObjectOfType<PvPSyncedTimeCounter>();
      // The outcome depends on the countdown. If it is active with 30 seconds left, a penalty
      // applies; if it is inactive, the popup shows without a penalty; if it is active with less
      // than 1 second left, the summary appears instead.
      if (instance.GetTimeLeft() >= 1 || !instance.IsActive)
      {
        bool shallGivePenalty = instance.GetTimeLeft() >= 1 && instance.IsActive;
        this.DisplayConnectionLostPopup(shallGivePenalty);
      }
      else
        this.DisplaySummary(this.GetScoresToAdd(1f));
      Evt<string>.Dispatch("GameAnalytics.PvPMissionAbandoned", "appFocusLost");
      this.HideNotifiers();
    }

    /// <summary>
    /// Handles a player leaving. What happens depends on whether the synced countdown is running
    /// and how much time is left.
    /// </summary>
    public override void PlayerDisconnected(string playerID)
    {
      PvPSyncedTimeCounter instance = UnityEngine.Object.FindObjectOfType<PvPSyncedTimeCounter>();
      if ((UnityEngine.Object) instance != (UnityEngine.Object) null && instance.IsActive)
      {
        // With more than 3 seconds left, a local drop-out ends this client's match with a penalty,
        // while a remote drop-out is handed to the AI.
        if (instance.GetTimeLeft() > 3)
        {
          Evt.Dispatch("PvPBoostManager.StopBoosting");
          if (playerID == PvPSniperMission.myID)
          {
            PvPSniperMission.PlayerState currentPlayer = this.CurrentPlayer;
            // A score of −1 excludes this player when GetScoreForPlace counts players.
            currentPlayer.Score = -1f;
            this._dontActualizeGameState = true;
            PopupLoader.Instance.HidePopup<PvPPlayerIsDeadDeathmatchPopup>(null);
            PopupLoader.Instance.UnloadPopup<PvPPlayerIsDeadDeathmatchPopup>();
            this.DisplayConnectionLostPopup(true);
            Evt<string>.Dispatch("GameAnalytics.PvPMissionAbandoned", "photonDisconnect");
          }
          else
          {
            PvPSniperMission.PlayerState playerState = this.GetPlayerState(playerID);
            playerState.isAI = true;
            this.ActualizeUIScores();
            this.pmm.connectedPlayers[playerID].isAI = true;
            this.aiManager.SetPlayerAsAI(playerID);
            // Only the master client resumes the AI and boost spawning after taking over the
            // leaver.
            if (PhotonNetwork.isMasterClient)
            {
              this.aiManager.ResumeAI();
              Evt.Dispatch("PvPBoostManager.StartBoosting");
            }
          }
        }
        else
        {
          // With 3 seconds or less left, only the local player's own disconnect matters: the
          // popups close and the rank summary is shown.
          if (!(playerID == PvPSniperMission.myID))
            return;
          PopupLoader.Instance.HidePopup<PvPDeathmatchFinishedPopup>(null);
          PopupLoader.Instance.HidePopup<PvPPlayerIsDeadDeathmatchPopup>(null);
          this.DisplaySummary(this.GetScoresToAdd(1f));
        }
      }
      else
      {
        // With no active countdown, a known leaver is just marked as AI.
        PvPSniperMission.PlayerState playerState = this.GetPlayerState(playerID);
        if (playerState == null)
          return;
        playerState.isAI = true;
      }
    }

    private PvPSniperMission.PlayerState GetPlayerState(string playerID)
    {
      return PvPSniperMission.holder.GetPlayerState(playerID);
    }
  }
}
