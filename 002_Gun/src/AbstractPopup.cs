/*
 * Coordinates every popup through static state that all subclasses share: a display list, a FIFO
 * queue of deferred show requests, and analytics bookkeeping. A subclass calls Show first. If
 * another popup is registered as displayed, or HoldAllPopups(true) is in effect, the request is
 * queued with its arguments and the active scene name, and Show returns false. Otherwise the popup
 * is registered and Show returns true. OnIntroFinish reports the opening and blocks the canvas.
 * OnOutroFinish, which OnDestroy also runs, reports the close, unregisters, starts the next queued
 * popup and unblocks; queued requests are replayed through the subclass's ShowDequeuedPopup with
 * the saved arguments.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityHelpers;

/// <summary>
/// Abstract popup. Used to manage dequeueing, and analytics; Inherit for easier integration.
/// </summary>
public abstract class AbstractPopup : MonoBehaviour
{
    /// <summary>
    /// Read by PopupLoader: when true the instance is parented under Camera3D and CameraDepth may
    /// be applied, otherwise it goes under Camera2D.
    /// </summary>
    public bool Require3DCamera;
    
    public abstract void Hide();
    /// <summary>
    /// Any negative value, such as the default -1, leaves Camera3D's depth alone; zero or more is
    /// applied when PopupLoader fetches the popup and is reset when it hides or unloads it.
    /// </summary>
    public float CameraDepth = -1;

    /// <summary>
    /// While true, every Show call with enqueue set is queued even when nothing is displayed.
    /// </summary>
    private static bool _enqueueAllPopups;
    private static Queue<QueuedPopupData> _enqueuedPopups;
    /// <summary>
    /// Any entry here makes later enqueue-able Show calls queue instead of displaying.
    /// </summary>
    private static List<AbstractPopup> _displayedPopups;
    /// <summary>
    /// Holds popups whose open event was sent, so a close event is only sent for those.
    /// </summary>
    private static List<AbstractPopup> _reportedPopups;

    /// <summary>
    /// Class names excluded from analytics events and from GetCurrentlyDisplayedPopupsNames.
    /// </summary>
    private static List<string> _classesNotToReport;


    public void OnDisable()
    {
    }


    private void OnEnabled()
    {
        if (transform.parent == null)
            Destroy(gameObject);
    }


    /// <summary>
    /// Destroying a popup runs the same close bookkeeping, so a destroyed popup leaves the display
    /// list and the queue advances.
    /// </summary>
    public virtual void OnDestroy()
    {
        OnOutroFinish();
    }


    /// <summary>
    /// Adds a class name to the shared exclusion list; it affects every instance of that class, and
    /// adding the same name twice is a no-op.
    /// </summary>
    protected void DontReport(string className)
    {
        if (_classesNotToReport == null)
            _classesNotToReport = new List<string>();

        if (_classesNotToReport.IndexOf(className) > -1)
            return;

        _classesNotToReport.Add(className);
    }


    protected static bool CanBeReported(string className)
    {
        if (_classesNotToReport == null)
            return true;

        if (_classesNotToReport.IndexOf(className) == -1)
            return true;

        return false;
    }


    /// <summary>
    /// Sends the open event only if this instance is registered as displayed and its class is not
    /// excluded.
    /// </summary>
    protected void ReportPopupToAnalytics(string popupName)
    {
        if (_displayedPopups == null || !_displayedPopups.Contains(this)) return;
        if (CanBeReported(GetType().Name))
        {
            if (_reportedPopups == null)
                _reportedPopups = new List<AbstractPopup>();

            _reportedPopups.Add(this);
            Evt<string>.Dispatch("GameAnalytics.NewPopup", popupName);
        }
    }


    /// <summary>
    /// The close event needs the same display registration, so OnOutroFinish must report before it
    /// unregisters.
    /// </summary>
    protected void ReportPopupClosedToAnalytics(string popupName)
    {
        if (_displayedPopups == null || !_displayedPopups.Contains(this)) return;
        if (CanBeReported(GetType().Name) && _reportedPopups != null && _reportedPopups.Contains(this))
        {
            _reportedPopups.Remove(this);
            Evt<string>.Dispatch("GameAnalytics.PopupClosed", popupName);
        }
    }


    protected void RegisterThisPopupDisplayed()
    {
        if (_displayedPopups == null)
            _displayedPopups = new List<AbstractPopup>();

        if (_displayedPopups.Contains(this)) return;

        _displayedPopups.Add(this);
    }


    protected void UnregisterThisPopupDisplayed()
    {
        if (_displayedPopups != null)
        {
            if (_displayedPopups.Contains(this))
                _displayedPopups.Remove(this);
        }
    }


    protected bool IsCurrPopupDisplayed()
    {
        if (_displayedPopups != null && _displayedPopups.Count > 0)
        {
            if (_displayedPopups.Contains(this))
                return true;
        }

        return false;
    }


    protected bool IsCurrPopupEnqueued()
    {
        if (_enqueuedPopups != null && _enqueuedPopups.Count > 0)
        {
            foreach (QueuedPopupData p in _enqueuedPopups)
            {
                if (p.popup == this)
                    return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Destroyed popups compare equal to null in Unity and are pruned here first, so a popup
    /// destroyed without going through OnOutroFinish does not block the queue.
    /// </summary>
    public static bool AnyPopupsDisplyed()
    {
        if (_displayedPopups != null && _displayedPopups.Count > 0)
        {
            for (int i = _displayedPopups.Count - 1; i > -1; i--)
            {
                if (_displayedPopups[i] == null)
                    _displayedPopups.RemoveAt(i);
            }
            if (_displayedPopups.Count > 0)
            {
                if (!_displayedPopups[0].gameObject.activeInHierarchy) // hide blockers are displayed covered by active popups and thus mark them as active in list 
                    DDebug.LogError("Warning! " + _displayedPopups[0].GetType().Name + " might be blocking popups' queue");
                return true;
            }
        }

        return false;
    }


    public static void HoldAllPopups(bool value)
    {
        _enqueueAllPopups = value;

        // judges sometimes complains about popups queue while thier are not popups at all
        if (!value && !AnyPopupsDisplyed())
            ShowQueuedPopupIfNeeded();
    }


    protected void EnqueuePopup(params object[] showParams)
    {
        if (_enqueuedPopups == null)
            _enqueuedPopups = new Queue<QueuedPopupData>();

        // The scene name is stored so the request is dropped if it is dequeued after a scene
        // change.
        var d = new QueuedPopupData(this, showParams, SceneManager.GetActiveScene().name);
        _enqueuedPopups.Enqueue(d);
    }


    /// <summary>
    /// Shows at most one queued popup. Null entries and entries from another scene are discarded,
    /// and it recurses to try the next one; nothing happens while held or while anything is
    /// displayed.
    /// </summary>
    protected static void ShowQueuedPopupIfNeeded()
    {
        if (!_enqueueAllPopups && _enqueuedPopups != null && _enqueuedPopups.Count > 0)
        {
            if (!AnyPopupsDisplyed())
            {
                QueuedPopupData d = _enqueuedPopups.Dequeue();
                if (d.popup == null)
                {
                    DDebug.LogError("Nulled popup in popups queue! Skipped.");
                    ShowQueuedPopupIfNeeded();
                    return;
                }
                if (d.popup != null && SceneHelpers.IsCurrentScene(d.currSceneName))
                    d.popup.ShowDequeuedPopup(d.showParams);
                else
                    ShowQueuedPopupIfNeeded();
            }

        }
    }


    private class QueuedPopupData
    {
        public AbstractPopup popup;
        public object[] showParams;
        public string currSceneName;

        public QueuedPopupData(AbstractPopup popup, object[] showParams, string currSceneName)
        {
            this.popup = popup;
            this.showParams = showParams;
            this.currSceneName = currSceneName;
        }
    }


    // dequeued popup should override this, to show itself with saved showParams
    protected virtual void ShowDequeuedPopup(object[] showParams)
    {
        DDebug.LogError(GetType().Name + " has 'ShowPopupAfterDequeue' metohod not overriden. You need to override it");
    }


    /// <summary>
    /// `this != null` is Unity's destroyed-object check, so a destroyed popup sends no event, but
    /// the canvas is still blocked.
    /// </summary>
    protected virtual void OnIntroFinish()
    {
        if (this != null)
            ReportPopupToAnalytics(GetType().Name);

        PopupCanvasBlocker.Block();
    }


    protected virtual void OnOutroFinish()
    {
        if (this != null)
            ReportPopupClosedToAnalytics(GetType().Name);

        // Unregistering has to come before ShowQueuedPopupIfNeeded, which does nothing while this
        // popup is still in the display list.
        UnregisterThisPopupDisplayed();
        ShowQueuedPopupIfNeeded();
        PopupCanvasBlocker.Unblock();
    }


    /// <summary>
    /// With enqueue false the popup is registered even when others are displayed or popups are
    /// held.
    /// </summary>
    protected virtual bool Show(bool enqueue = true, params object[] showParams)
    {
        if (enqueue)
        {
            if (AnyPopupsDisplyed() || _enqueueAllPopups)
            {
                EnqueuePopup(showParams);
                return false;
            }
        }
        RegisterThisPopupDisplayed();

        return true; // show this popup
    }


    /// <summary>
    /// Returns null when no popup has ever been registered, but an empty array when the list exists
    /// and is empty.
    /// </summary>
    public static string[] GetCurrentlyDisplayedPopupsNames()
    {
        List<string> popupNames = new List<string>();

        if (_displayedPopups == null)
        {
            DDebug.LogError("_Displayed popups are null");
            return null;
        }

        string name;
        for (int i = 0; i < _displayedPopups.Count; i++)
        {
            name = _displayedPopups[i].GetType().Name;

            if (CanBeReported(name))
                popupNames.Add(name);
        }
        return popupNames.ToArray();
    }
}
