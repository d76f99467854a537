/*
 * Slides a UI widget into view when a show event carries its button ID, and moves or fades it back
 * out when a matching hide event arrives. Awake stores the resting local position, which the
 * summary below expects to sit outside the screen edge, and starts listening for show events. The
 * hide listener is attached only while at least one show is outstanding. Show and Hide each abort
 * the other's running tween before starting their own. The collider is on only while the button is
 * shown, so clicks, which are rebroadcast as a click event, are otherwise ignored.
 */
using UnityHelpers;
using UnityEngine;

/// <summary>
/// Requires that the anchor goes outside the screen edges as well as having
/// a collider and a UIButton.
/// </summary>
[RequireComponent(typeof (UIWidget))]
public class EdgeHUDButton : MonoBehaviour
{
	/// <summary>
	/// Event listening for events sent to a GameHud button
	/// </summary>
	public struct Events
	{
		public const string SHOW = "EdgeHUDButton.Show";
		public const string HIDE = "EdgeHUDButton.Hide";
		public const string CLICK = "EdgeHUDButton.Click";
	}

	public enum ShowDir
	{
		topDown = 1
	}

	public enum HideMode
	{
		slideOut = 1,
		fadeOut = 2
	}

	[SerializeField]
	private ShowDir _ShowDirection = ShowDir.topDown;
	[SerializeField]
	private HideMode _HideMode = HideMode.slideOut;
	[SerializeField]
	private float _ShowAnimDuration = 0.4f;
	[SerializeField]
	private float _HideAnimDuration = 0.4f;
	
	[SerializeField]
	private string _ButtonID;

	/// <summary>
	/// Resting position captured in Awake; every Show starts from it and slide-out returns to it.
	/// </summary>
	private Vector3 _originalPos;
	private Vector3 _destinationPos;
	private UIWidget _widget;
	private Collider _collider;
	private Action _showAnim;
	private Action _hideAnim;
	//Making sure Awake has been called
	private bool _initialized = false;
	//used in case this button is singular and gets activated twice
	private int _numActivations;


	public void Awake()
	{
		_originalPos = transform.localPosition;
		
		//components
		_widget = GetComponent<UIWidget>();
		// The collider stays off until the first Show, so the button cannot be clicked while
		// parked off screen.
		_collider = this.GetComponent<Collider>();
		if (_collider != null)
			_collider.enabled = false;

		_numActivations = 0;

		//Register Events
		Evt<string>.Register(Events.SHOW, OnShow);
		_initialized = true;

	}//-------------------------------------------------------------------------------

	public void OnDestroy()
	{
		Evt<string>.Unregister(Events.SHOW, OnShow);
		// The hide listener may still be attached if the object is destroyed while shown, so it is
		// removed here as well.
		Evt<string>.Unregister(Events.HIDE, OnHide);

		KillShowAnim();
		KillHideAnim();
	}//-------------------------------------------------------------------------------

	//bound to widget's OnClick (UIButtonMessage)
	private void OnClick()
	{
		// Dispatched without the button ID, so listeners cannot tell from the event alone which
		// edge button was clicked.
		Evt.Dispatch(Events.CLICK);
	}//-------------------------------------------------------------------------------


	/// <summary>
	/// Should use unique button IDs to show and hide the correct button
	/// </summary>
	private void OnShow(string buttonID)
	{
		if (buttonID != this._ButtonID)
			return;

		// Post-increment: only the first show of a run attaches the hide listener, so two shows
		// give a count of 2 but one listener.
		if (_numActivations++ == 0)
			Evt<string>.Register(Events.HIDE, OnHide);
		// Every matching show replays the slide from the resting position, even when the button is
		// already visible.
		Show();
	}//-------------------------------------------------------------------------------

	/// <summary>
	/// Only hides after the last "OnHide" has been called.
	/// </summary>
	private void OnHide(string buttonID)
	{
		if (buttonID != this._ButtonID)
			return;

		// Two shows need two hides: the first takes the count from 2 to 1 and leaves the button
		// up, and the second reaches 0, detaches the listener and hides. The clamp keeps the count
		// from going negative.
		if (--_numActivations <= 0)
		{
			_numActivations = 0;
			Evt<string>.Unregister(Events.HIDE, OnHide);
			Hide();
		}
	}//-------------------------------------------------------------------------------


	private void Show()
	{
		if (!_initialized)
			return;

		ResetButton();

		switch (_ShowDirection)
		{
			case ShowDir.topDown:
				// For topDown, the button slides down by the widget height; for example, resting y
				// 300 with height 80 gives y 220.
				_destinationPos = _originalPos - new Vector3(0, _widget.height, 0);
				break;
			default:
				_destinationPos = Vector3.zero;
				DDebug.LogError("Not handledf animation direction");
				break;
		}

		// Stops a running hide tween so it does not fight the show tween over the position.
		KillHideAnim();

		_showAnim = new EaseExponentialOut(new MoveLocalTo(_destinationPos, _ShowAnimDuration, true));
		_showAnim.Start(this.gameObject);

		if (_collider != null)
			_collider.enabled = true;
	}//-------------------------------------------------------------------------------

	/// <summary>
	/// Returns the button to its resting, hidden spot at full opacity. It also runs at the end of a
	/// fade-out, so the next Show starts visible.
	/// </summary>
	private void ResetButton()
	{
		if (!_initialized)
			return;

		transform.localPosition = _originalPos;
		this._widget.alpha = 1;
	}//-------------------------------------------------------------------------------

	private void Hide()
	{
		if (!_initialized)
			return;

		// The collider is switched off first, so clicks are ignored for the whole hide animation.
		if (_collider != null)
			_collider.enabled = false;

		KillShowAnim();

		switch (_HideMode)
		{
			case HideMode.slideOut:
				_hideAnim = new EaseExponentialOut(new MoveLocalTo(_originalPos, _HideAnimDuration, true));
				break;
			case HideMode.fadeOut:
				// The fade leaves the button in place at alpha 0, then ResetButton moves it back
				// to rest and restores alpha 1.
				_hideAnim = new Sequence(new FadeUIWidgetTo(0, _HideAnimDuration), new Call(ResetButton));
				break;
			default:
				_hideAnim = new EaseExponentialOut(new MoveLocalTo(_originalPos, _HideAnimDuration, true));
				break;
		}

		_hideAnim.Start(this.gameObject);
	}//-------------------------------------------------------------------------------

	/// <summary>
	/// Aborts and then clears the reference, so repeated calls, including the one from OnDestroy,
	/// do nothing.
	/// </summary>
	private void KillShowAnim()
	{
		if (_showAnim != null)
		{
			_showAnim.Abort();
			_showAnim = null;
		}

	}//-------------------------------------------------------------------------------

	private void KillHideAnim()
	{
		if (_hideAnim != null)
		{
			_hideAnim.Abort();
			_hideAnim = null;
		}

	}//-------------------------------------------------------------------------------



}
