/*
 * Runs one shooting range mission. It stays hidden until startEvent arrives, then shows its
 * children, registers the wave and hit handlers, disables deadly weapons and starts the HUD
 * countdown. When the countdown finishes, it sends the begin events, enables weapons again and
 * starts one of two runs: a high-score run that ends when the mission timer's countdown expires,
 * or a stopwatch run that ends when lastWave reaches ended. Each wave appears when its own
 * startEvent arrives. Ending sends the end events, posts the leaderboard score, stops the timer
 * and forces mission success, and the hit of every shot target is recorded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Gun.FirebaseManagment;
using Gun.GameModes.ShootingRange;
using UnityEngine;

public class ShootingRangeMissionBehaviour : CustomMissionBehaviour
{
  public string startEvent;
  public Type type;
  public List<string> sendEventsOnBegin;
  public List<string> sendEventsOnEnd;
  public ShootingRangeWave lastWave;
  /// <summary>
  /// Set on each start; ShootingRangeWave reads it to learn the active mode.
  /// </summary>
  public static ShootingRangeMissionBehaviour LastStartedMission { get; private set; }

  [SerializeField]
  private ShootingRangeWave[] _AllWaves;

  /// <summary>
  /// Holds the closure registered for each wave, in wave order, so UnregisterEvents can remove the
  /// same delegates by index.
  /// </summary>
  private List<EvtDelegate> _allWavesStartHandlers;

  /// <summary>
  /// When true, wave 0 appears as soon as the countdown finishes, and its own start event is
  /// ignored.
  /// </summary>
  [SerializeField]
  private bool _showFirstWaveRightAfterCountdown = true;

  public float countdownDuration;

  public List<TargetPracticeHit> RecordedHits { get; private set; }

  private void Awake()
  {
    this.RecordedHits = new List<TargetPracticeHit>();
    this._allWavesStartHandlers = new List<EvtDelegate>();
    // Only the start event is registered here; the other handlers wait until the mission actually
    // starts.
    EvtBase<EvtDelegate>.Register(startEvent, OnStartEventReceived);
    this.EnableAllChildren(false);
  }

  private void OnDestroy()
  {
    this.UnregisterEvents();
  }

  public override void InitializeBehaviour()
  {
  }

  public override void DestroyBehaviour()
  {
  }

  protected override void RegisterEvents()
  {
    base.RegisterEvents();

    EvtBase<EvtDelegate<float, GameObject, string>>.Register("AbstractTargetBoard.TARGET_SHOT", OnTargetShot);

    for (int i = 0; i < this._AllWaves.Length; i++)
    {
      // Copy of the loop index, so each closure keeps its own wave number.
      int currWaveIndex = i;

      EvtDelegate waveHandler = delegate
      {
        if (this._showFirstWaveRightAfterCountdown == true && currWaveIndex == 0)
        {
          return;
        }
        this.ShowWave(currWaveIndex);
        };

      EvtBase<EvtDelegate>.Register(this._AllWaves[i].startEvent, waveHandler);
      this._allWavesStartHandlers.Add(waveHandler);
    }

    EvtBase<EvtDelegate>.Register("HUDCountdown.COUNTDOWN_FINISHED", OnCountdownFinished);

  }

  protected override void UnregisterEvents()
  {
    // The start event is always removed, even when the other handlers were never registered.
    EvtBase<EvtDelegate>.Unregister(startEvent, OnStartEventReceived);

    if (!_eventsRegistered)
      return;

    base.UnregisterEvents();

    EvtBase<EvtDelegate<float, GameObject, string>>.Unregister("AbstractTargetBoard.TARGET_SHOT", OnTargetShot);

    for (int i = 0; i < _AllWaves.Length; i++)
    {
      EvtBase<EvtDelegate>.Unregister(_AllWaves[i].startEvent, _allWavesStartHandlers[i]);
    }

    EvtBase<EvtDelegate>.Unregister("HUDCountdown.COUNTDOWN_FINISHED", OnCountdownFinished);
  }

  private void OnStartEventReceived()
  {
    LastStartedMission = this;
    // Stops the coroutines of any earlier run before starting again.
    StopAllCoroutines();
    EnableAllChildren();
    RegisterEvents();
    Evt<bool>.Dispatch("PlayerWeapon.DeadlyWeaponsEnabled", false);
    Evt.Dispatch("HUDCountdown.START_COUNTDOWN");
  }

  private void ShowWave(int waveIndex)
  {
    // An index past the last wave is ignored.
    if (waveIndex >= _AllWaves.Length)
      return;

    _AllWaves[waveIndex++].ShowWave();
  }

  private void OnCountdownFinished()
  {
    SendStartEvents();
    Evt<bool>.Dispatch("PlayerWeapon.DeadlyWeaponsEnabled", true);

    // Other Type values start no coroutine, so nothing here ends the mission.
    switch (this.type)
    {
      case Type.highScore:
        StartCoroutine(HighscoreRun());
        break;
      case Type.stopwatch:
        StartCoroutine(StopwatchRun());
        break;
    }

    // Wave 0 is shown here only when the flag is set, once the mode coroutine has started.
    if (this._showFirstWaveRightAfterCountdown)
      ShowWave(0);
  }

  private IEnumerator HighscoreRun()
  {
    Evt.Dispatch("MissionTimer.enable");
    Evt.Dispatch("ShootingRangeScore.enable");
    Evt.Dispatch("ShootingRangeScoreIndicator.enable");
    // The callback runs when the timer's countdown ends and starts OnCountdownEnded, which closes
    // the mission.
    Evt<float, Action>.Dispatch("MissionTimer.startCountdown", countdownDuration, () => StartCoroutine(OnCountdownEnded()));

    yield return null;
  }

  private IEnumerator StopwatchRun()
  {
    Evt.Dispatch("MissionTimer.enable");
    Evt.Dispatch("MissionTimer.startTimer");

    // Checked once per frame until lastWave reports ended; lastWave must be assigned for this wait
    // to finish.
    yield return new WaitUntil(() => { return this.lastWave.CurrentState == ShootingRangeWave.State.ended; });

    OnMissionEnded();
  }

  private void SendStartEvents()
  {
    for (int index = 0; index < sendEventsOnBegin.Count; index++)
      Evt.Dispatch(sendEventsOnBegin[index]);
  }

  private void SendEndEvents()
  {
    for (int index = 0; index < sendEventsOnEnd.Count; index++)
      Evt.Dispatch(sendEventsOnEnd[index]);
  }

  private void EnableAllChildren(bool enable = true)
  {
    for (int index = 0; index < transform.childCount; ++index)
      transform.GetChild(index).gameObject.SetActive(enable);
  }

  private void OnMissionEnded()
  {
    SendEndEvents();
    PostLeaderboardScore();
    Evt.Dispatch("MissionTimer.stopTimer");
    UnityHelpers.MonoSingleton<ChallengeBalance>.instance.ForceMissionSuccess(0f);
  }

  protected virtual void OnTargetShot(float points, GameObject target, string shooterID)
  {
    // Only hits on AnimatedTargetBoard targets with a non-null hit are recorded; shots on other
    // boards are ignored.
    AnimatedTargetBoard targetBoard = target.GetComponent<AnimatedTargetBoard>();
    if (targetBoard != null && targetBoard.hit != null)
      this.RecordedHits.Add(targetBoard.hit);
  }

  /// <summary>
  /// Saves the run to the selected mode's boards, the friends' and the global one; a playtest posts
  /// nothing. The score is the success popup's: points, or milliseconds in time missions.
  /// </summary>
  private void PostLeaderboardScore()
  {
    FirebaseManager firebase = FirebaseManager.Instance;
    // A missing Firebase instance or database also skips posting.
    if (PlayShootingRangeScreen.Playtest || firebase == null || firebase.Db == null)
      return;

    bool time = PlayShootingRangeScreen.SelectedMission.missionType == ShootingRangeMissionScene.Type.time;
    // A time of 12.3456 seconds becomes 12345 ms because the cast truncates; a score of 87.9
    // becomes 87.
    int score = time ? (int)(MissionTimer.ActiveInstance.Time * 1000) : Mathf.FloorToInt(ShootingRangeScore.ActiveInstance.Score);
    WeaponItem weapon = UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeapon;
    FirebaseDbNodes.LeaderboardScore entry = new FirebaseDbNodes.LeaderboardScore(firebase.UserId, score, firebase.Username, weapon.gearName,
      PersistentDataAccessors.GetEquippedSkin(weapon.itemKey), PersistentAssets.instance.ranks.GetRank(UserPreferences.XpCount),
      time ? FirebaseDbNodes.LeaderboardScore.timeScore : FirebaseDbNodes.LeaderboardScore.pointsScore);

    // Daily challenge runs go to the boards for the server day; every other mode goes to the
    // boards for the server week.
    if (PlayShootingRangeScreen.SelectedMode == PlayShootingRangeScreen.Modes.dailyChallenge)
    {
      firebase.Db.SaveShootingRangeDailyLeadeboardScore(entry, firebase.Db.GetServerDay());
      firebase.Db.SaveShootingRangeGlobalDailyLeadeboardScore(entry, firebase.Db.GetServerDay());
    }
    else
    {
      firebase.Db.SaveShootingRangeWeeklyLeadeboardScore(entry, firebase.Db.GetServerWeek());
      firebase.Db.SaveShootingRangeGlobalWeeklyLeadeboardScore(entry, firebase.Db.GetServerWeek());
    }
  }

  private IEnumerator OnCountdownEnded()
  {
    // Stops zoom and shooting and idles the weapon, then waits 0.75 seconds before ending the
    // mission.
    UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.SetZoomMode(false);
    UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.ShootingEnabled = false;
    UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.SetIdle(0.15f, -1f, false);
    yield return new WaitForSeconds(0.75f);
    OnMissionEnded();
  }

  public enum Type
  {
    highScore,
    stopwatch,
  }
}
