/*
 * Singleton reward popup that shows a title, a reason text and a currency amount, and fades in and
 * out. Callers reach it through Instance, which is set in Awake or found by object name. Show
 * stores the amount and calls UpdateView to rebind the buttons and refresh the currency display.
 * Show then fades the panel in. Hide fades it out and deactivates it only after the fade ends.
 */
using UnityEngine;





using UnityHelpers;



public class RewardPopup : MonoBehaviour 
{

	private static RewardPopup instance;



	public GameObject okButton;

	public GameObject exitButton;

	public CurrencyIcon[] currencyIcons;

	public UIText labelNeededCurency;

	public GameObject rewardTextLabel;

	public GameObject rewardTitleLabel;

	public GameObject toDisable;

	

	private UIPanel panel;

	private EvtDelegate _onSuccess;

	private int rewardResources;

	private bool _currencyIsSoft = true;



	/// <summary>
	/// Returns the cached instance when there is one. Otherwise it looks up the scene object named
	/// "Popup - Reward", and if that is absent it logs an error and returns null.
	/// </summary>
	public static RewardPopup Instance 

	{

		get

		{

			if(instance != null) return instance;



			GameObject popup = GameObject.Find("Popup - Reward");

			if(popup != null) 

			{

				instance = popup.GetComponent<RewardPopup>();

				return instance;

			}



			DDebug.LogError("No reward popup on the scene!", LogTags.defaultTag);

			return null;

		}

	}



	private void Awake()

	{

		instance = this;

		// The popup starts hidden, but its children are switched on so they are already active
		// once Show activates the root.
		gameObject.SetActive(false);



		foreach (Transform child in gameObject.transform) 
		{

			child.gameObject.SetActive (true);

		}



		panel = GetComponent<UIPanel>();

	}



	/// <summary>
	/// Clears the static reference so Instance does not return a destroyed object.
	/// </summary>
	void OnDestroy()

	{

		instance = null;

	}



	void OnDisable()

	{

		if(toDisable != null)

		{

			toDisable.SetActive(false);

		}

	}



	public void Show(string title, string rewardFor, int coinsCount)

	{

		rewardResources = coinsCount;

		gameObject.SetActive(true);



		// The root is activated first. If UpdateView reports failure, the root is switched back
		// off and the texts are left unchanged.
		if(!UpdateView())

		{

			gameObject.SetActive(false);

			return;

		}

		

		if(panel)

		{

			// Alpha is reset to zero so the fade always starts from invisible and reaches full
			// opacity in 0.25 seconds.
			panel.alpha = 0;

			UnityHelpers.FadeUIPanelTo action = new UnityHelpers.FadeUIPanelTo(1, 0.25f);

			action.Start(gameObject);

		}



		rewardTextLabel.GetComponent<UIText> ().text = rewardFor;

		rewardTitleLabel.GetComponent<UIText> ().text = title;

	}



	public void Hide()

	{

		if(panel)

		{

			panel.alpha = 1;

			UnityHelpers.FadeUIPanelTo action = new UnityHelpers.FadeUIPanelTo(0, 0.25f);

			var disableGameobjectAc = new UnityHelpers.Call (delegate {

				gameObject.SetActive(false);

			});

			// The deactivation runs as the second step of the sequence so the object is not
			// disabled before the fade-out finishes.
			var sequence = new UnityHelpers.Sequence(new UnityHelpers.FiniteTimeAction[] { action, disableGameobjectAc });

			sequence.Start(gameObject);

		}

		else

		{

			gameObject.SetActive(false);

		}

	}



	private bool UpdateView()

	{

		// Both buttons are rebound on every Show, and each one only hides the popup.
		okButton.SafeComponent<UIButtonDelegate> ().onClickHandler = OnClickExit;

		exitButton.SafeComponent<UIButtonDelegate> ().onClickHandler = OnClickExit;



		foreach (CurrencyIcon icon in currencyIcons) 
		{

			if(icon != null)

			{

                icon.SetSoft(_currencyIsSoft);

			}

		}



		labelNeededCurency.text = rewardResources.ToString();

		rewardTextLabel.SetActive(true);



		return true;

	}



	private void OnClickExit()

	{

		Hide();

	}



	private void Clean()

	{

		_onSuccess = null;

		rewardResources = 0;

		_currencyIsSoft = true;

	}



}
