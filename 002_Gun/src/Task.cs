/*
 * Abstract base for tasks stored as ScriptableObjects. It tracks a New or Done status and builds
 * display text from a description template. Subclasses subscribe to events in OnEnter and
 * unsubscribe in OnExit. SetIsDone marks completion and then either unsubscribes or, for challenge
 * tasks, dispatches "ChallengeTaskFinished".
 */
using System;
using System.Linq;
using UnityEngine;
using Galnovia;
using System.Reflection;
using System.Text.RegularExpressions;

[Serializable]
public abstract class Task : ScriptableObject
{
    public enum ConfirmStatus
    {
        New,
        Done
    }

    [SerializeField] public bool persistent;
    [SerializeField] public GameObject iconPrefab;
    [SerializeField] public bool cannotDoInGame = false;
    [SerializeField] public bool challengeTask = false;

    [SerializeField] public bool finishImmediately = false;

    [SerializeField] public string description = string.Empty;
    [SerializeField] public string header = "task";
    [NonSerialized] public int skipCost = 1;
    [NonSerialized] public string key = string.Empty;

    [NonSerialized] private string decorated = string.Empty;

    private ConfirmStatus _currStatus = ConfirmStatus.New;

    public abstract void OnEnter();
    public abstract void OnExit();

    /// <summary>
    /// Replaces each "{name}" in description with the value of the public field of that name, found
    /// by reflection on the runtime type; "Kill {amount} enemies" with amount 5 becomes "Kill 5
    /// enemies". Unknown names and null values are left as written. The result is cached and
    /// returned unchanged unless refresh is true.
    /// </summary>
    public string DecorateDescription(bool refresh = false)
    {
        if (!refresh && decorated.Length > 0)
        {
            return decorated;
        }

        if (properties == null)
        {
            // Field names are gathered once per instance and reused by later calls.
            properties = Array.ConvertAll(GetType().GetFields(), field => field.Name);
        }

        decorated = description;
        var matches = Regex.Matches(description, @"\{[^\{\}]+\}");
        foreach (Match m in matches)
        {
            var p = m.Value;
            if (p != null && p.Length > 2)
            {
                p = p.Replace("{", string.Empty);
                p = p.Replace("}", string.Empty);

                if (properties.Contains(p))
                {
                    var me = GetType();
                    var myField = me.GetField(p);
                    if (myField != null)
                    {
                        var pV = myField.GetValue(this);
                        if (pV != null)
                        {
                            decorated = decorated.Replace(m.Value, string.Empty + pV);
                        }
                    }
                }
            }
        }

        return decorated;
    }

    public override string ToString()
    {
        return DecorateDescription(true);
    }

    [NonSerialized] private string[] properties;

    /// <summary>
    /// A challenge task stays subscribed after completing; only ordinary tasks call OnExit here.
    /// </summary>
    public virtual void SetIsDone()
    {
        if (!challengeTask)
        {
            SetAsDone();
            OnExit();
        }
        else
        {
            SetAsDone();
            Evt.Dispatch("ChallengeTaskFinished");
        }
    }

    public ConfirmStatus ProgressStatus()
    {
        return _currStatus;
    }

    public virtual bool IsDone()
    {
        if (ProgressStatus() == ConfirmStatus.Done)
        {
            return true;
        }

        return false;
    }

    public void SetAsDone()
    {
        _currStatus = ConfirmStatus.Done;
    }

    /// <summary>
    /// The loop argument is not used here; overrides may read it.
    /// </summary>
    public virtual void Reset(int loop = 0)
    {
        _currStatus = ConfirmStatus.New;
    }

    public abstract int Remains();
}
