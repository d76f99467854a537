/*
 * Low-memory warning popup built on AbstractPopup. Show continues only when base.Show accepts the
 * request. It then fills both messages, fades the panel in over 0.25 seconds and reports an
 * analytics event. A dequeued show calls back into Show with the single RAM value. Hide fades out,
 * deactivates the object and dispatches POPUP_CLOSED, and the OK button is wired to Hide in Awake.
 */
using UnityEngine;
using UnityHelpers;

public class LowRamPopup : AbstractPopup
{
	public GameObject okButton;
	public UIText message1;
	public UIText message2;

	private UIPanel panel;

	private void Awake()
	{
		panel = GetComponent<UIPanel>();
		okButton.SafeComponent<UIButtonDelegate>().onClickHandler = OnClickExit;
	}

	public void Show(int ramSize, string headerText = "", string messageText = "")
	{
		// When base.Show returns false, nothing is shown and no analytics event is sent.
		if(!base.Show(false, ramSize))
			return;

		gameObject.SetActive(true);

		// Only an empty string selects the default text; a null argument is assigned as is.
		message1.text = headerText != string.Empty ? headerText : "MINIMUM 1GB OF RAM RECOMMENDED";

		message2.text = messageText != string.Empty? messageText : "WE ARE SETTING LOWEST QUALITY, BUT THE GAME MAY BE UNSTABLE OR CRASH.";

		// Fade alpha
		if(panel)
		{
			// Starts fully transparent so the fade always runs from 0 to 1.
			panel.alpha = 0.0f;
			
			// Build sequence object
			UnityHelpers.FadeUIPanelTo fade1	= new UnityHelpers.FadeUIPanelTo(1.0f, 0.25f);
			UnityHelpers.Call call				= new UnityHelpers.Call(() =>
			{
				OnIntroFinish();
			});
			
			UnityHelpers.Sequence sequence = new UnityHelpers.Sequence(fade1, call);
			
			sequence.Start(gameObject);
		} else
		{
			// Without a UIPanel, the intro finishes at once with no fade.
			OnIntroFinish();
		}

		Evt.Dispatch("GameAnalytics.ShortOnRAM");
	}

	public override void Hide()
	{
		// Fade alpha
		if(panel)
		{
			panel.alpha = 1.0f;
			
			// Build sequence object
			UnityHelpers.FadeUIPanelTo fade1	= new UnityHelpers.FadeUIPanelTo(0.0f, 0.25f);
			UnityHelpers.Call call				= new UnityHelpers.Call(() =>
			{
				// Deactivation and the close event wait until the fade-out is done.
				gameObject.SetActive(false);
				OnOutroFinish();
				
				Evt.Dispatch(Event.POPUP_CLOSED);
			});
			
			UnityHelpers.Sequence sequence = new UnityHelpers.Sequence(fade1, call);
			
			sequence.Start(gameObject);
		} else
		{
			gameObject.SetActive(false);
			OnOutroFinish();

			Evt.Dispatch(Event.POPUP_CLOSED);
		}
	}
	
	private void OnClickExit()
	{
		Hide();
	}

	protected override void ShowDequeuedPopup(object[] showParams)
	{
		// Needs exactly one parameter, cast to int, so dequeued popups always show the default
		// texts.
		if(showParams != null && showParams.Length == 1)
		{
			Show((int)showParams[0]);
		} else
		{
			DDebug.LogError("No arguments passed to AbstractPopup.Show()");
		}
	}

	public struct Event
	{
		public const string POPUP_CLOSED	= "LowRamPopup.POPUP_CLOSED";
	}
}
