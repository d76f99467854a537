/*
 * Moves the letterbox strips named topStrip and bottomStrip to a given state as a one-step
 * command. Each strip eases in local space toward a marker child of its parent. While it moves, a
 * schedule runs a call that marks the strip as changed. A final call in the move sequence aborts
 * that schedule.
 */
using UnityEngine;
using UnityHelpers;

/// <summary>
/// Slides the letterbox strips to their "destination" markers (shown) or back to their
/// "original" places (hidden), like EnemyCommandTogglMovieStrips but to a given state.
/// </summary>
[System.Serializable]
public class EnemyCommandShowHideMovieStrips : EnemyCommand
{
    public bool show = true;
    public float duration = 2f;

    public static string CommandName()
    {
        return "ShowHideMovieStrips";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandShowHideMovieStrips).show = show;
        (other as EnemyCommandShowHideMovieStrips).duration = duration;
        return other;
    }

    public static void ShowHideMovieStrips(bool show, float duration)
    {
        // A strip that cannot be found is passed as null and skipped by MoveStrip.
        MoveStrip(GameObject.Find("topStrip"), show, duration);
        MoveStrip(GameObject.Find("bottomStrip"), show, duration);
    }

    /// <summary>
    /// The "original" marker is made at the strip's place on first use, so the strip can go back.
    /// </summary>
    private static void MoveStrip(GameObject strip, bool show, float duration)
    {
        // A strip with no parent or no destination marker stays where it is.
        if (strip == null || strip.transform.parent == null)
        {
            return;
        }
        GameObject parent = strip.transform.parent.gameObject;
        GameObject destination = parent.FindGameObjectWithNameInChilds("destination");
        if (destination == null)
        {
            return;
        }
        GameObject original = parent.FindGameObjectWithNameInChilds("original");
        if (original == null)
        {
            original = new GameObject("original");
            original.transform.parent = parent.transform;
            // The marker is set by world position, but because it shares the strip's parent, its
            // localPosition matches the strip's, and that is the value the move target reads.
            original.transform.position = strip.transform.position;
        }
        Vector3 to = (show ? destination : original).transform.localPosition;

        // Ending the actions already running on the strip lets a new show or hide take over from a
        // move still under way.
        ActionManager.AbortTarget(strip);
        Schedule redraw = new Schedule(new Call(delegate
        {
            EnemyCommandTogglMovieStrips.MarkAsChangedRecursive(strip);
        }));
        redraw.Start(strip);
        // Showing eases out, fast at first and slow at the end, while hiding eases in; both take
        // the same duration.
        ActionEase move = show ? (ActionEase) new EaseExponentialOut(new MoveLocalTo(to, duration, true)) : new EaseExponentialIn(new MoveLocalTo(to, duration, true));
        new Sequence(move, new Call(delegate
        {
            redraw.Abort();
        })).Start(strip);
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);
        ShowHideMovieStrips(show, duration);
        isDone = true;
    }

    public override void FixedUpdate()
    {
    }
}
