/*
 * Controls one wave of target boards found under child objects named Dynamic and Static. Awake
 * collects the boards and sets how many hits are needed. ShowWave registers the hit handlers and
 * starts ShowTargets, which sends the begin events and waits while too many static boards are up.
 * It then raises dynamic boards, up to amountOfSimultaneousTargets at once, until enough are down.
 * Each hit on this wave's boards lowers both counters. At zero it sends the end events, sets
 * State.ended and dispatches ForceFinishEnemyWave; the hide event hides every board and stops the
 * coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShootingRangeWave : MonoBehaviour
{
  public const string willHitLastTargetEvent = "ShootingRangeWave.willHitLastTargetEvent";
  public bool shuffleTargets;
  public string hideEvent;
  public string startEvent;
  /// <summary>
  /// Number of dynamic hits needed; because boards are raised repeatedly, it can exceed the number
  /// of dynamic boards.
  /// </summary>
  public int dynamicTargetsToTakeDown;
  public List<string> sendEventsOnBegin;
  public List<string> sendEventsOnEnd;
  /// <summary>
  /// Upper bound on how many boards ShowTargets keeps up at once.
  /// </summary>
  public int amountOfSimultaneousTargets = 1;
  private List<AnimatedTargetBoard> dynamicTargets;
  private List<AnimatedTargetBoard> staticTargets;
  private AnimatedTargetBoard lastDynamicTarget;
  /// <summary>
  /// Both counters drop on each hit of this wave's boards, and ShowTargets polls them.
  /// </summary>
  private int currentlyVisibleTargets;
  private int targetsToTakeDown;

  public ShootingRangeWave.State CurrentState { get; private set; }

  /// <summary>
  /// False when the Dynamic child was missing, leaving the list null, or when it held no boards.
  /// </summary>
  private bool HasDynamicTargets
  {
    get
    {
      if (this.dynamicTargets != null)
        return this.dynamicTargets.Count > 0;
      return false;
    }
  }

  private bool HasStaticTargets
  {
    get
    {
      if (this.staticTargets != null)
        return this.staticTargets.Count > 0;
      return false;
    }
  }

  private void Awake()
  {
    this.FillTargets();
    this.RegisterEvents();
    this.CurrentState = ShootingRangeWave.State.waiting;
    this.targetsToTakeDown = 0;
    if (this.HasDynamicTargets)
    {
      // With 5 dynamic hits required and 3 static boards, 8 hits end the wave.
      this.targetsToTakeDown += this.dynamicTargetsToTakeDown;
      if (this.shuffleTargets)
        this.Shuffle();
      // Dynamic boards start hidden and are raised by ShowTargets, while static boards show on
      // start.
      for (int index = 0; index < this.dynamicTargets.Count; ++index)
        this.dynamicTargets[index].showOnStart = false;
    }
    if (!this.HasStaticTargets)
      return;
    this.targetsToTakeDown += this.staticTargets.Count;
    for (int index = 0; index < this.staticTargets.Count; ++index)
      this.staticTargets[index].showOnStart = true;
  }

  private void OnDestroy()
  {
    this.UnregisterEvents();
  }

  protected void RegisterEvents()
  {
    // Only the hide event is registered at Awake; ShowWave adds the hit handlers.
    if (string.IsNullOrEmpty(this.hideEvent))
      return;
    EvtBase<EvtDelegate>.Register(this.hideEvent, new EvtDelegate(this.OnHideEventReceived));
  }

  protected void UnregisterEvents()
  {
    EvtBase<EvtDelegate<float, GameObject, string>>.Unregister("AbstractTargetBoard.TARGET_SHOT", new EvtDelegate<float, GameObject, string>(this.OnTargetShot));
    EvtBase<EvtDelegate<AbstractTargetBoard>>.Unregister("AbstractTargetBoard.WILL_BE_TARGET_SHOT", new EvtDelegate<AbstractTargetBoard>(this.OnTargetWillBeShot));
    if (string.IsNullOrEmpty(this.hideEvent))
      return;
    EvtBase<EvtDelegate>.Unregister(this.hideEvent, new EvtDelegate(this.OnHideEventReceived));
  }

  protected virtual void OnTargetShot(float points, GameObject target, string shooterID)
  {
    AnimatedTargetBoard component = target.GetComponent<AnimatedTargetBoard>();
    // Hits on boards that belong to other waves are ignored.
    if (!(this.HasDynamicTargets && this.dynamicTargets.Contains(component) || this.HasStaticTargets && this.staticTargets.Contains(component)))
      return;

    // In high-score mode the taunt plays with true only for a hit worth at least MaxScore; in
    // other modes it plays with false on every hit.
    if (ShootingRangeMissionBehaviour.LastStartedMission.type == ShootingRangeMissionBehaviour.Type.highScore)
    {
      if (points >= component.MaxScore)
        UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.PlayerTargetBoardTauntSound(true);
    }
    else
      UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.PlayerTargetBoardTauntSound(false);

    --this.currentlyVisibleTargets;
    --this.targetsToTakeDown;
  }

  /// <summary>
  /// In stopwatch mode, fires willHitLastTargetEvent when this is the mission's last wave, the
  /// board's CanShootDown is true and at most one hit remains.
  /// </summary>
  protected virtual void OnTargetWillBeShot(AbstractTargetBoard target)
  {
    ShootingRangeMissionBehaviour lastStartedMission = ShootingRangeMissionBehaviour.LastStartedMission;
    if (lastStartedMission.type != ShootingRangeMissionBehaviour.Type.stopwatch)
      return;
    AnimatedTargetBoard component = target.GetComponent<AnimatedTargetBoard>();
    if (!((UnityEngine.Object) lastStartedMission.lastWave == (UnityEngine.Object) this) || !component.CanShootDown || this.targetsToTakeDown > 1)
      return;
    Evt<AbstractTargetBoard>.Dispatch("ShootingRangeWave.willHitLastTargetEvent", target);
  }

  private void OnHideEventReceived()
  {
    // Removes its own handler, so the hide runs once per registration.
    EvtBase<EvtDelegate>.Unregister(this.hideEvent, new EvtDelegate(this.OnHideEventReceived));
    this.StopAllCoroutines();
    this.currentlyVisibleTargets = 0;
    this.targetsToTakeDown = 0;
    this.lastDynamicTarget = null;
    if (this.HasDynamicTargets)
    {
      for (int index = 0; index < this.dynamicTargets.Count; ++index)
        this.dynamicTargets[index].Show(false);
    }
    if (!this.HasStaticTargets)
      return;
    for (int index = 0; index < this.staticTargets.Count; ++index)
      this.staticTargets[index].Show(false);
  }

  private IEnumerator ShowTargets()
  {
    for (int index = 0; index < this.sendEventsOnBegin.Count; ++index)
      Evt.Dispatch(this.sendEventsOnBegin[index]);
    if (this.HasStaticTargets)
    {
      // Static boards count as visible, so with 3 static boards and amountOfSimultaneousTargets 1,
      // dynamic boards start only after all 3 are down.
      currentlyVisibleTargets = this.staticTargets.Count;
      yield return (object)new WaitWhile((Func<bool>)(() =>
      {
        if (this.currentlyVisibleTargets >= this.amountOfSimultaneousTargets)
          return true;
        return false;
      }));
    }
    if (this.HasDynamicTargets)
    {
      while (this.targetsToTakeDown > 0)
      {
        // Raises boards only while more hits remain than boards are already up; with 2 hits left
        // and 2 boards up, nothing is raised.
        for (int i = 0; i < this.dynamicTargets.Count && this.targetsToTakeDown - this.currentlyVisibleTargets > 0; ++i)
        {
          // Picks a board whose CanShootDown is false and skips the one raised last, unless it is
          // the only dynamic board, so the same board does not appear twice in a row.
          if (!this.dynamicTargets[i].CanShootDown && ((UnityEngine.Object)this.lastDynamicTarget != (UnityEngine.Object)this.dynamicTargets[i] || this.dynamicTargets.Count == 1))
          {
            ++this.currentlyVisibleTargets;
            this.lastDynamicTarget = this.dynamicTargets[i];
            this.dynamicTargets[i].Show(true);

            // Waits until a slot frees up below the limit or no hits remain.
            yield return (object)new WaitUntil((Func<bool>)(() =>
            {
              if (this.currentlyVisibleTargets < this.amountOfSimultaneousTargets)
                return true;
              if (this.targetsToTakeDown > 0)
                return false;
              return true;
            }));
          }
        }
        // When every remaining hit is already up, waits for all of them instead of looping.
        if (this.targetsToTakeDown - this.currentlyVisibleTargets <= 0)
        {
          yield return (object)new WaitUntil((Func<bool>)(() =>
          {
            if (this.targetsToTakeDown <= 0)
              return true;
            return false;
          }));
        }
        // Reshuffles before the next pass, whatever shuffleTargets is set to.
        if (this.targetsToTakeDown > 0)
          this.Shuffle();
        yield return null;
      }
    }
    // Covers waves with only static boards, and waves whose dynamic loop never ran.
    yield return (object)new WaitUntil((Func<bool>)(() =>
    {
      if (this.targetsToTakeDown <= 0)
        return true;
      return false;
    }));
    // Hit handling stops before the end events, so later hits no longer change the counters.
    EvtBase<EvtDelegate<float, GameObject, string>>.Unregister("AbstractTargetBoard.TARGET_SHOT", new EvtDelegate<float, GameObject, string>(this.OnTargetShot));
    for (int index = 0; index < this.sendEventsOnEnd.Count; ++index)
      Evt.Dispatch(this.sendEventsOnEnd[index]);
    this.CurrentState = ShootingRangeWave.State.ended;
    Evt.Dispatch("ForceFinishEnemyWave");
  }

  private void Shuffle()
  {
    if (!this.HasDynamicTargets)
      return;
    // Draws from a copy without replacement, which gives a random ordering of the same boards.
    List<AnimatedTargetBoard> list = this.dynamicTargets.Select(x => x).ToList();
    for (int index = 0; index < this.dynamicTargets.Count; ++index)
    {
      int itemIndex = UnityEngine.Random.Range(0, list.Count);
      this.dynamicTargets[index] = list[itemIndex];
      list.RemoveAt(itemIndex);
    }
  }

  private void FillTargets()
  {
    // A missing Dynamic or Static child leaves the matching list null, which the Has properties
    // treat as empty.
    Transform targetTransform1 = this.transform.Find("Dynamic");
    Transform targetTransform2 = this.transform.Find("Static");
    if ((bool) ((UnityEngine.Object) targetTransform1))
      this.dynamicTargets = targetTransform1.GetComponentsInChildren<AnimatedTargetBoard>().ToList();
    if (!(bool) ((UnityEngine.Object) targetTransform2))
      return;
    this.staticTargets = targetTransform2.GetComponentsInChildren<AnimatedTargetBoard>().ToList();
  }

  public void ShowWave()
  {
    EvtBase<EvtDelegate<float, GameObject, string>>.Unregister("AbstractTargetBoard.TARGET_SHOT", new EvtDelegate<float, GameObject, string>(this.OnTargetShot));

    EvtBase<EvtDelegate<AbstractTargetBoard>>.Unregister("AbstractTargetBoard.WILL_BE_TARGET_SHOT", new EvtDelegate<AbstractTargetBoard>(this.OnTargetWillBeShot));

    EvtBase<EvtDelegate<float, GameObject, string>>.Register("AbstractTargetBoard.TARGET_SHOT", new EvtDelegate<float, GameObject, string>(this.OnTargetShot));

    EvtBase<EvtDelegate<AbstractTargetBoard>>.Register("AbstractTargetBoard.WILL_BE_TARGET_SHOT", new EvtDelegate<AbstractTargetBoard>(this.OnTargetWillBeShot));

    // Stops any earlier ShowTargets run and resets the visible count, while targetsToTakeDown
    // keeps its current value.
    this.StopAllCoroutines();
    this.CurrentState = ShootingRangeWave.State.started;
    this.currentlyVisibleTargets = 0;
    this.StartCoroutine(this.ShowTargets());
  }

  public enum State
  {
    waiting,
    started,
    ended,
  }
}
