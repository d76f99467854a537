using UnityEngine;

/// <summary>
/// Melee attackers line up in front of the player: the command waits until enough places of
/// the shared queue are free, takes them for the enemy and is done. A killed enemy frees them.
/// </summary>
[System.Serializable]
public class EnemyCommandQueueUp : EnemyCommand
{
    public const int QUEUE_SIZE = 4;

    public static bool[] IsQueueFree = NewQueue();

    public int places = 1;

    public override bool cloneable
    {
        get { return true; }
    }

    public static string CommandName()
    {
        return "QueueUp";
    }

    public static void ResetQueue()
    {
        IsQueueFree = NewQueue();
    }

    private static bool[] NewQueue()
    {
        bool[] queue = new bool[QUEUE_SIZE];
        for (int i = 0; i < queue.Length; i++)
        {
            queue[i] = true;
        }
        return queue;
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandQueueUp).places = places;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);
        TryToQueueUp();
    }

    public override void FixedUpdate()
    {
        if (!isDone)
        {
            TryToQueueUp();
        }
    }

    private void TryToQueueUp()
    {
        int free = 0;
        foreach (bool place in IsQueueFree)
        {
            if (place)
            {
                free++;
            }
        }
        if (free < Mathf.Min(places, QUEUE_SIZE))
        {
            return;
        }
        int taken = 0;
        for (int i = 0; i < IsQueueFree.Length && taken < places; i++)
        {
            if (IsQueueFree[i])
            {
                IsQueueFree[i] = false;
                target.occupyingQueueIndices.Add(i);
                taken++;
            }
        }
        target.isOccupyingMeleeQueue = true;
        isDone = true;
    }
}
