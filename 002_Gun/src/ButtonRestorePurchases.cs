/*
 * Clicking shows an in-progress popup, subscribes to the restore success and failure events, and
 * asks the purchase controller to restore purchases. Whichever result arrives shows its own popup,
 * hides the in-progress popup and unsubscribes both handlers; OnDestroy also unsubscribes, so no
 * handler outlives the button.
 */
using UnityEngine;

public class ButtonRestorePurchases : MonoBehaviour
{
	/// <summary>
	/// The popup setups are static delegates, created once and shared by every button instance.
	/// </summary>
	private static PopupLoader.PopupDelegate<SimpleMonit> operationInProgressPopup = (simpleMonit) =>
	{
		simpleMonit.Show(Localization.Get("operationInProgressHeader"), Localization.Get("operationInProgressDescription"), false);
	};

	private static PopupLoader.PopupDelegate<ConfirmMonit> restoreFinishedPopup = (confirmMonit) =>
	{
		confirmMonit.Show(Localization.Get("PopupRestoreHeader"), Localization.Get("PopupRestoreDsc"), false);
	};

	private static PopupLoader.PopupDelegate<ConfirmMonit> restoreFailedPopup = (confirmMonit) =>
	{
		confirmMonit.Show(Localization.Get("PopupProblemHeader"), Localization.Get("PopupRestoreFailedDsc"), false);
	};

	private void OnDestroy()
	{
		UnregisterEvents();
	}

	private void OnClick()
	{
		ShowOperationInProgressNotification();
		// Handlers are registered before the restore starts, so a result raised during the
		// RestorePurchases call itself is still caught.
		RegisterEvents();
		PMPurchaseController.Instance.RestorePurchases();
	}

	private void RegisterEvents()
	{
		Evt.Register("PMPurchaseController.RESTORE_SUCCESS", DisplayRestoreFinished);
		Evt.Register<string>("PMPurchaseController.RESTORE_FAILED", DisplayRestoreFailed);
	}

	private void UnregisterEvents()
	{
		Evt.Unregister("PMPurchaseController.RESTORE_SUCCESS", DisplayRestoreFinished);
		Evt.Unregister<string>("PMPurchaseController.RESTORE_FAILED", DisplayRestoreFailed);
	}

	private void ShowOperationInProgressNotification()
	{
		PopupLoader.Instance.GetPopup(operationInProgressPopup);
	}

	private void HideOperationInprogressNotification()
	{
		PopupLoader.Instance.HidePopup<SimpleMonit>();
	}

	private void HideInfoPanel()
	{
		PopupLoader.Instance.HidePopup<ConfirmMonit>();
	}

	private void DisplayRestoreFinished()
	{
		PopupLoader.Instance.GetPopup(restoreFinishedPopup);

		HideOperationInprogressNotification();
		UnregisterEvents();
	}

	/// <summary>
	/// The error text is not shown; the failure popup uses fixed localized strings.
	/// </summary>
	private void DisplayRestoreFailed(string error)
	{
		PopupLoader.Instance.GetPopup(restoreFailedPopup);

		HideOperationInprogressNotification();
		UnregisterEvents();
	}
}
