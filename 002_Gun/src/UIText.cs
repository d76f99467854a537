/*
 * Drives every UILabel on this object and its children from one text value. It can swap a key for
 * an infinity object, format numbers compactly, switch to a system font and shrink text that
 * outgrows the widget. The raw value is kept in _text while the labels get the formatted one, and
 * Start or refreshOnUpdate reapply it through the setter.
 */
using System;
using UnityEngine;

public class UIText : MonoBehaviour
{
	private string _text;

	private UILabel[] labels;

	[NonSerialized]
	public bool refreshOnUpdate;

	public string infinityKey = string.Empty;

	public bool changeFont;

	public bool autoFormatInt;

	public bool infinity;

	public GameObject infinityObject;

	public bool resizeFreelyToMaxWidth;

	private Font originalFont;

	private void Awake()
	{
		labels = UnityHelpers.GameObjectExtensions.GetComponentSOnSelfOrInChilds<UILabel>(base.gameObject).ToArray();
		// With no labels, the component removes itself.
		if (labels.Length <= 0)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		if (changeFont)
		{
			this.originalFont = this.labels[0].trueTypeFont;
		}
	}

	public void Start()
	{
		// If nothing set the text before Start, the first label's text is adopted and passed
		// through the setter so formatting applies to it.
		if (this._text == null)
		{
			this._text = this.labels[0].text;
			this.text = this._text;
		}
		else
		{
			this.text = this._text;
		}
	}

	public UILabel mainLabel
	{
		get
		{
			// Fetches the labels again if the cache is empty, so this also works before Awake.
			if (this.labels == null || this.labels.Length == 0)
			{
				this.labels = UnityHelpers.GameObjectExtensions.GetComponentSOnSelfOrInChilds<UILabel>(base.gameObject).ToArray();
			}
			if (this.labels.Length > 0)
			{
				return this.labels[0];
			}
			return null;
		}
	}

	public int fontSize
	{
		get
		{
			int result;
			if (this.mainLabel != null)
			{
				result = this.mainLabel.fontSize;
			}
			else
			{
				result = 0;
			}
			return result;
		}
		set
		{
			if (this.labels == null || this.labels.Length == 0)
			{
				this.labels = UnityHelpers.GameObjectExtensions.GetComponentSOnSelfOrInChilds<UILabel>(base.gameObject).ToArray();
			}
			UILabel[] array = this.labels;
			for (int i = 0; i < array.Length; i++)
			{
				UILabel uilabel = array[i];
				uilabel.fontSize = value;
			}
		}
	}

	public string text
	{
		get
		{
			return this._text;
		}
		set
		{
			if (this.infinity && this.infinityObject != null)
			{
				// Runs only when infinity and infinityObject are both set. A value matching
				// infinityKey blanks the labels and shows infinityObject; any other value hides
				// it.
				if (value == this.infinityKey)
				{
					value = string.Empty;
					this.infinityObject.SetActive(true);
				}
				else
				{
					this.infinityObject.SetActive(false);
				}
			}
			// Stored before number formatting, so the getter returns the raw value.
			this._text = value;
			if (this.autoFormatInt)
			{
				string formatted = value;
				try
				{
					// Text that is not an integer is shown as is; long.Parse can still throw
					// OverflowException or ArgumentNullException, which are not caught here.
					formatted = UIText.FormatIntM(long.Parse(value));
				}
				catch (FormatException)
				{
					formatted = value;
				}
				value = formatted;
			}
			if (this.labels == null || this.labels.Length == 0)
			{
				this.labels = UnityHelpers.GameObjectExtensions.GetComponentSOnSelfOrInChilds<UILabel>(base.gameObject).ToArray();
			}
			if (this.labels != null)
			{
				UILabel[] array = this.labels;
				for (int i = 0; i < array.Length; i++)
				{
					UILabel uilabel = array[i];
					if (this.changeFont)
					{
						// Assigns the font only when it differs from the wanted one.
						if (Localization.useSystemFont)
						{
							if (uilabel.trueTypeFont != UnityHelpers.MonoSingleton<LocalizationManager>.instance.GetSystemFont())
							{
								uilabel.trueTypeFont = UnityHelpers.MonoSingleton<LocalizationManager>.instance.GetSystemFont();
							}
						}
						else if (uilabel.trueTypeFont != this.originalFont)
						{
							uilabel.trueTypeFont = this.originalFont;
						}
					}
					if (this.resizeFreelyToMaxWidth)
					{
						// Measures with ResizeFreely first. If the label comes out wider than this
						// object's UIWidget, it switches to ShrinkContent at that width and sets
						// the text again.
						UIWidget component = base.gameObject.GetComponent<UIWidget>();
						uilabel.overflowMethod = UILabel.Overflow.ResizeFreely;
						uilabel.text = value;
						if (uilabel.width > component.width)
						{
							uilabel.overflowMethod = UILabel.Overflow.ShrinkContent;
							uilabel.width = component.width;
							uilabel.text = value;
						}
					}
					else
					{
						uilabel.text = value;
					}
				}
			}
		}
	}

	private void Update()
	{
		if (this.refreshOnUpdate)
		{
			// Cleared first so the refresh runs once, on the next Update.
			this.refreshOnUpdate = false;
			this.text = this.text;
		}
	}

	/// <summary>
	/// Examples: 2,345,678 gives 2.34M; 1,050,000 gives 1.05M; 1,005,000 gives 1M because the rest
	/// is under 10,000; 12,345 gives 12 345; 9,999 stays 9999; negative values fall through to
	/// plain ToString.
	/// </summary>
	public static string FormatIntM(long value)
	{
		long millions = value / 1000000L;
		if (millions > 0L)
		{
			long belowMillion = value % 1000000L;
			string decimals;
			if (belowMillion >= 10000L)
			{
				long hundredthsOfMillion = belowMillion / 10000L;
				// Hundredths of a million, truncated and always two digits.
				decimals = "." + hundredthsOfMillion.ToString("D2");
			}
			else
			{
				decimals = string.Empty;
			}
			return millions.ToString() + decimals + "M";
		}
		long thousands = value / 1000L;
		long belowThousand = value % 1000L;
		if (thousands < 10L)
		{
			return value.ToString();
		}
		// The remainder is padded to three digits, so 100,007 gives 100 007.
		return thousands.ToString() + " " + belowThousand.ToString("D3");
	}
}
