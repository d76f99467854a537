/*
 * Switches store tabs by dispatching an "OnTabChange" event with the configured tab type when the
 * object is clicked or enabled, each trigger gated by its own flag.
 */
using UnityEngine;

public class ChangeFundsFilter : MonoBehaviour
{
	private void OnClick()
	{
		if (this.onClick)
		{
			ChangeFundsFilter.ChangeTab(this.tabType);
		}
	}

	private void OnEnable()
	{
		if (this.onEnable)
		{
			ChangeFundsFilter.ChangeTab(this.tabType);
		}
	}

	public static void ChangeTab(PMPurchaseController.TabType tabType)
	{
		Evt<PMPurchaseController.TabType>.Dispatch("OnTabChange", tabType);
	}

	public PMPurchaseController.TabType tabType;

	public bool onEnable;

	public bool onClick = true;
}
