/*
 * Exposes the most recently awakened panel through a static reference and fills its label with the
 * given reason followed by localized text.
 */
using UnityEngine;
using UnityEngine.UI;

public class FreeGiftPanel : MonoBehaviour
{

	public static FreeGiftPanel Instance;

	private const string FREE_GIFT_LABEL_KEY = "toGetFreeGift";

	[SerializeField]
	private Text _GiftReason;

	private void Awake ()
	{
		Instance = this;
	}

	private void OnDestroy ()
	{
		Instance = null;
	}

	public void SetReason(string reason)
	{
		_GiftReason.text = reason + " " + Localization.Get(FREE_GIFT_LABEL_KEY);
	}
}
