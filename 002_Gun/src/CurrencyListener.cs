/*
 * Displays the player's soft or hard currency balance in a UILabel or UIText and animates it
 * toward the current balance. Each frame, Update smooths the shown number toward UserPreferences
 * with SmoothDamp. UpdateCurrency is called every frame when customEvent is empty, or through the
 * int event named by customEvent, which is registered in OnEnable and unregistered in OnDisable.
 * When anim is set, each change in value plays a scale pulse on this object and a small sideways
 * kick on the icon.
 */
using UnityEngine;
using UnityHelpers;

public class CurrencyListener : MonoBehaviour
{
    public new bool soft = false;
    public string customEvent = null;
    public bool anim = false;

    public GameObject icon;

    private Vector3 originalScale;
	
	private UILabel label = null;
    private UIText text = null;
    
	/// <summary>
	/// The number currently shown; velocity is the SmoothDamp state that carries between frames.
	/// </summary>
	private float currentValue = 0f;
	private float velocity = 0f;
    private int refreshOnEnable = 0;
	
	/// <summary>
	/// Last value UpdateCurrency accepted; -1 as a start means the first real value is seen as a
	/// change.
	/// </summary>
	private int theValue = -1;

	Vector3 originalIconPosition = Vector3.zero;

    private int Currency
    {
        get
        {
            // Balances are rounded to the nearest int, so 12.5f shows as 12 and 13.5f as 14, by
            // Mathf.RoundToInt's banker's rounding.
            if (soft)
                return Mathf.RoundToInt(UserPreferences.SoftCurrency);
            else
                return Mathf.RoundToInt(UserPreferences.HardCurrency);
        }
    }

    UnityHelpers.Action currentAnim;
    UnityHelpers.Action currentIconAnim;

    void OnEnable()
    {
		label = GetComponent<UILabel>();
        text = GetComponent<UIText>();

        // Scale and icon position are captured on every enable and are the rest poses the
        // animations return to.
        originalScale = transform.localScale;
		if(icon != null)
			originalIconPosition = icon.transform.localPosition;

		if (text != null)
		{
            text.text = this.Currency.ToString();
        }

		// Starting at the live balance means enabling shows the current amount at once, with no
		// count-up from zero.
		currentValue = this.Currency;

        EvtBase<EvtDelegate<int>>.Register(customEvent, new EvtDelegate<int>(UpdateCurrency));

        refreshOnEnable = 0;
	}

	void OnDisable()
	{
        EvtBase<EvtDelegate<int>>.Unregister(customEvent, new EvtDelegate<int>(UpdateCurrency));
    }

	void OnDestroy()
	{
		StopAllCoroutines ();
	}

    void Update()
    {
		string oldValue = (label != null) ? label.text : text.text;

        if (string.IsNullOrEmpty(customEvent))
        {
            UpdateCurrency(this.Currency);
        }

        // With a smoothing time of 0.2 s, a jump from 100 to 200 covers most of the gap within
        // about half a second.
        currentValue = Mathf.SmoothDamp(currentValue, this.Currency, ref velocity, 0.2f);

        if (label != null)
        {
            label.text = Mathf.RoundToInt(currentValue).ToString();
        }
        else
        {
            text.text = Mathf.RoundToInt(currentValue).ToString();
        }
    }
	
	private void UpdateCurrency(int newValueInt)
	{
        // Calls that arrive while the object is inactive only record the value and skip the
        // animation.
        if (!gameObject.activeInHierarchy)
        {
            refreshOnEnable = newValueInt;
            return;
        }
		if(theValue != newValueInt)
		{
			theValue = newValueInt;
			if(anim)
			{
				if(currentAnim != null)
				{
					currentAnim.Abort();
					currentAnim = null;
				}

                // Example: a rest scale of (1,1,1) pops to (1.2,1.2,1.2) in 0.05 s and eases back
                // over 0.30 s.
                Vector3 tempScale = this.originalScale * 1.2f;

				ScaleTo scale			= new ScaleTo(tempScale, 0.05f, false);
				EaseExponentialOut ease	= new EaseExponentialOut(new ScaleTo(originalScale, 0.30f, false));
				Call callback 			= new Call(delegate()
				                                   {
					currentAnim					= null;
				});
				
				currentAnim				= new Sequence(scale, ease, callback);
                // The sequence is still kept in currentAnim when the object is inactive, so the
                // next change can abort it.
                if (gameObject != null && gameObject.activeSelf)
                {
                    currentAnim.Start(gameObject);
                }
				
				if(icon != null)
				{
					Vector3 iconDestination		= originalIconPosition + Vector3.left * 10;
					
					if(currentIconAnim != null)
					{
						currentIconAnim.Abort();
						currentIconAnim = null;
					}

					// A zero duration snaps the icon 10 units left, and the eased move then slides
					// it back over 0.30 s.
					MoveLocalTo moveScale				= new MoveLocalTo(iconDestination, 0.0f, false);
					EaseExponentialOut iconEase			= new EaseExponentialOut(new MoveLocalTo(originalIconPosition, 0.30f, false));
					Call iconCallback					= new Call(delegate()
					{
						currentIconAnim						= null;
					});
					
					currentIconAnim						= new Sequence(moveScale, iconEase, iconCallback);

                    if (icon != null && icon.activeSelf)
                    {
					    currentIconAnim.Start(icon);
                    }
				}
			}
		}
	}	
}
