/*
 * Shows a notification marker for one NotificationType, either by fading an NGUI widget's alpha or
 * by toggling its GameObject, with an optional numeric counter. The total it shows adds its own
 * active flag (counted as 1), its ActiveCount, the recursive sum of its children and the counts
 * from summedMirrors, and that total is then pushed to mirrors. Initialize must run before the
 * event handlers work, because it builds EventKey and registers Deactivate and OnMakeVisible.
 * Every view refresh asks the controller to refresh the views that list this type as a child.
 */
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class NotificationMarkerView : MonoBehaviour
{
	private const string KEY_PREFIX = "notificationMarkers.";
	private const string EVENT_KEY_DEACTIVATION_SUFIX = ".deactivate";
	private const string PREFS_KEY_ACTIVE = ".active";
	
	[SerializeField] private UILabel counterLabel;
	[SerializeField] private Text counterText;
	[SerializeField] private NotificationMarkerView[] children;
	[SerializeField] private NotificationType notificationType;
	[SerializeField] private bool keepActiveInPrefs;
	[SerializeField] private MarkerMirror[] mirrors;
	[SerializeField] private MarkerMirror[] summedMirrors;
	
	private UIWidget spriteWidget;
	private bool _forceInvisible;
	private bool active;
	
	public bool Active
	{
		get
		{
			// When keepActiveInPrefs is set, the flag is stored in ObscuredPrefs under
			// "notificationMarkers.<type>.active", so it persists; otherwise it lives only in the
			// field.
			return keepActiveInPrefs ? ObscuredPrefs.GetBool(KEY_PREFIX + notificationType + PREFS_KEY_ACTIVE) : active;
		}

		private set
		{
			if (keepActiveInPrefs)
			{
				ObscuredPrefs.SetBool(KEY_PREFIX + notificationType + PREFS_KEY_ACTIVE, value);
			}
			else
			{
				active = value;
			}
		}
	}

	public string EventKey
	{
		get; private set;
	}
	
	public string ActivePrefsKey
	{
		get; private set;
	}
	
	public int ActiveCount { get; private set; }
	
	public NotificationType NotificationType => notificationType;

	#region Unity callbacks
    private void OnEnable()
    {
	    UpdateView();
    }
    
    /// <summary>
    /// Handles the MAKE_VISIBLE event, where type All targets every marker; a false value hides the
    /// marker in UpdateView whatever its counts are.
    /// </summary>
    private void OnMakeVisible(NotificationType type, bool value)
    {
	    if (type == notificationType || type ==  NotificationType.All)
	    {
		    _forceInvisible = !value;
		    UpdateView();
	    }
    }

    public void OnDestroy()
    {
	    Evt.Unregister(EventKey, Deactivate);
	    Evt.Unregister<NotificationType, bool>(Events.MAKE_VISIBLE, OnMakeVisible);
    }
	#endregion
    
    /// <summary>
    /// While ActiveCount is positive, each call removes one count; only a call made at zero clears
    /// the active flag. For example, ActiveCount 2 with Active true needs three calls to clear the
    /// marker's own state. OffersMenuButton drops straight to zero on the first call.
    /// </summary>
    public void Deactivate()
    {
	    if (ActiveCount > 0)
	    {
		    ActiveCount -= 1;
		    if (notificationType == NotificationType.OffersMenuButton)
		    {
			    ActiveCount = 0;
		    }
	    }
	    else
	    {
		    Active = false;
	    }
	    UpdateView();
	    NotificationMarkersController.UpdateParentViews(notificationType);
    }
    
    public void UpdateView()
    {
	    int totalActiveCount = 0;
	    
	    // _forceInvisible overrides every source; otherwise any single positive source makes the
	    // marker visible.
	    if (!_forceInvisible && (Active || GetActiveChildrenSum() > 0 || ActiveCount > 0 || summedMirrors.Sum(x => x.CurrentActiveCount) > 0))
	    {
		    Visible(true);

		    if (Active)
		    {
			    totalActiveCount++;
		    }
		    // Example: Active true, ActiveCount 2, children summing 3 and no summed mirrors gives
		    // a label of 6.
		    totalActiveCount += ActiveCount;
		    totalActiveCount += GetActiveChildrenSum();
		    totalActiveCount += summedMirrors.Sum(x => x.CurrentActiveCount);

		    // counterLabel takes priority over counterText; with neither set, the number is not
		    // shown.
		    if (counterLabel)
		    {
			    counterLabel.text = totalActiveCount.ToString();
		    }
		    else if (counterText)
		    {
			    counterText.text = totalActiveCount.ToString();
		    }
	    }
	    else
	    {
		    Visible(false);
	    }
	    
	    // Mirrors receive 0 whenever the marker is hidden.
	    foreach (var marker in mirrors
	    )
	    {
		    marker.UpdateMirror(totalActiveCount);
	    }
	    
	    NotificationMarkersController.UpdateParentViews(notificationType);
    }

    private void Visible(bool value)
    {
	    // With a UIWidget the object stays active and only alpha changes, so OnEnable does not
	    // fire again; the implicit bool check on this skips destroyed components.
	    if (spriteWidget)
	    {
		    spriteWidget.alpha = value ? 1 : 0;
		    spriteWidget.Invalidate(true);
	    }
	    else if (this)
	    {
		    gameObject.SetActive(value);
	    }
    }
    
    public void Initialize()
    {
	    spriteWidget = GetComponent<UIWidget>();
	    // Widget markers are switched on here because from now on they hide through alpha only.
	    if (spriteWidget && !gameObject.activeSelf)
	    {
		    gameObject.SetActive(true);
	    }
	    
	    EventKey = KEY_PREFIX + notificationType + EVENT_KEY_DEACTIVATION_SUFIX;
	    ActivePrefsKey = KEY_PREFIX + notificationType + PREFS_KEY_ACTIVE;

		UpdateView();

	    Evt.Register<NotificationType, bool>(Events.MAKE_VISIBLE, OnMakeVisible);
		Evt.Register(EventKey, Deactivate);
    }
    
    public void Activate()
    {
	    if (!Active)
	    {
		    Active = true;
		    UpdateView();
	    }
    }
    
    /// <summary>
    /// Negative counts are logged and ignored, which keeps the previous count.
    /// </summary>
    public void SetActiveCount(int count)
    {
	    if (count < 0)
	    {
		    DDebug.LogError("Count cannot be lower then zero");
		    return;
	    }
		ActiveCount = count;
		UpdateView();
    }

    public bool HasChildOfType(NotificationType type)
    {
	    return children.Any(x => x.notificationType == type);
    }

    public bool HasMarker(NotificationMarkerView marker)
    {
	    return children.Contains(marker);
    }

    /// <summary>
    /// Recursive: each direct child adds 1 if Active, plus its ActiveCount, plus its own children's
    /// sum.
    /// </summary>
    public int GetActiveChildrenSum()
    {
	    var childrenSum = children.Sum(x => x.GetActiveChildrenSum()) + children.Sum(x => x.ActiveCount);
	    return children == null ? 0 : children.Count(x => x.Active) + childrenSum;
    }

    public struct Events
    {
	    public const string MAKE_VISIBLE = "NotificationMarkerView.ACTIVATE_ALL";
    }
}
