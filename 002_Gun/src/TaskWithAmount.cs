/*
 * Base for tasks finished by reaching a count. Subclasses subscribe in RegisterTaskEvent and raise
 * the count through HandleTaskEvent or SetAmount, and the task finishes once the count reaches
 * amount. OnEnter and OnExit are guarded by active, so subscribing happens once. Persistent tasks
 * load and save their count under "amount:" plus key.
 */
using System;
using UnityEngine;
using Galnovia;

[Serializable]
public abstract class TaskWithAmount : Task
{
    [NonSerialized] public int amount = 1;
    protected int currentAmount = 0;
    public int increaseAmount = 1;

    private bool _amountChanged = true;
    private int _cachedAmount = -100;

    [NonSerialized] private bool active = false;

    protected TaskWithAmount()
    {
    }

    public override void OnEnter()
    {
        if (active)
        {
            return;
        }

        // A finished ordinary task does not subscribe again; a challenge task restarts with its
        // target set to increaseAmount.
        if (!challengeTask)
        {
            if (ProgressStatus() == ConfirmStatus.Done)
            {
                return;
            }
        }
        else
        {
            amount = increaseAmount;
        }

        currentAmount = persistent
            ? PersistentData.GetInt("amount:" + key, 0, PersistentData.StartTrackMode.notEncrypted)
            : 0;
        RegisterTaskEvent();
        active = true;
    }

    public override void OnExit()
    {
        if (!active)
        {
            return;
        }

        if (persistent)
        {
            PersistentData.SetInt("amount:" + key, currentAmount, false);
            PersistentData.Save();
        }

        UnregisterTaskEvent();
        active = false;
    }

    /// <summary>
    /// For an ordinary task the base call runs OnExit first, so a persistent count is saved before
    /// it is zeroed here.
    /// </summary>
    public override void SetIsDone()
    {
        base.SetIsDone();
        SetAmount(0);
    }

    protected void HandleTaskEvent()
    {
        IncrmentAmount();
        if (CheckAmountComplete())
        {
            SetIsDone();
        }
    }

    protected abstract void RegisterTaskEvent();
    protected abstract void UnregisterTaskEvent();

    public int GetAmount()
    {
        return currentAmount;
    }

    protected void SetAmount(int v)
    {
        currentAmount = v;
    }

    protected void IncrmentAmount()
    {
        SetAmount(GetAmount() + 1);
    }

    protected bool CheckAmountComplete()
    {
        return GetAmount() >= amount;
    }

    /// <summary>
    /// Target minus count until done, then 0.
    /// </summary>
    public override int Remains()
    {
        return !IsDone() ? amount - GetAmount() : 0;
    }

    /// <summary>
    /// A loop above zero raises the target, so amount 3 with increaseAmount 2 becomes 5, and the
    /// count restarts at 0.
    /// </summary>
    public override void Reset(int loop = 0)
    {
        if (loop > 0)
        {
            amount += increaseAmount;
        }

        SetAmount(0);
        base.Reset();
    }

    public override string ToString()
    {
        return "- " + base.ToString() + (!IsDone() ? (" - " + (amount - GetAmount()) + " remains\n") : "- done\n");
    }
}
