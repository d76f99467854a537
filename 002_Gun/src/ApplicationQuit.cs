/*
 * Handles the quit button in two parallel steps. If the synchro singleton exists, it starts a
 * profile synchronization, and it shows a confirm/reject popup. The application quits only once
 * the player has confirmed and no synchronization is pending, and whichever of the two finishes
 * last calls Application.Quit. Cancelling clears the flags, but a synchronization that is already
 * running still completes and reports back.
 */
using UnityEngine;
using UnityHelpers;

public class ApplicationQuit : MonoBehaviour
{
    private bool            _quitClicked            = false;
    private bool            _confirmQuitClicked     = false;
    private bool            _synchroPending         = false;
    private SimpleMonit     _simpleMonitRef;

    public void OnClick()
    {
        // _quitClicked blocks re-entry until confirm or cancel clears it, so repeated clicks open
        // no extra popups and start no further synchronizations.
        if (_quitClicked)
        {
            return;
        }
        _quitClicked = true;

        _confirmQuitClicked = false;

        _simpleMonitRef = null;
        if (MonoSingleton<Galnovia.dataSynchro.PersistentDataSynchro>.instance)
        {
            _synchroPending = true;
            MonoSingleton<Galnovia.dataSynchro.PersistentDataSynchro>.instance.SynchronizeData(OnProfileSynchroResult, 10f);
        }

        PopupLoader.PopupDelegate<ConfirmRejectMonit>    confirmQuitMonit    = 
            delegate(ConfirmRejectMonit confirmRejectMonit)
            { 
                confirmRejectMonit.onConfirmClick = OnConfirmQuit;
                confirmRejectMonit.onCancelClick  = OnCancelQuit;
                confirmRejectMonit.Show(Localization.Get("quitHeader"), Localization.Get("quitDescription"), false); 
            };

        PopupLoader.Instance.GetPopup(confirmQuitMonit);
    }

    private void OnConfirmQuit(GameObject go)
    {
        _quitClicked = false;
        _confirmQuitClicked = true;
        // If the synchronization has already reported back, or was never started, the quit happens
        // at once. Otherwise a saving popup is shown, and OnProfileSynchroResult performs the quit
        // later.
        if (!_synchroPending)
        {
            Application.Quit();
        }
        else
        {
            PopupLoader.PopupDelegate<SimpleMonit> progressSavinghMonit =
            delegate(SimpleMonit simpleMonit)
            {
                _simpleMonitRef = simpleMonit;
                simpleMonit.Show("Saving progress", "wait while progress is being saved...", false);
            };
            PopupLoader.Instance.GetPopup(progressSavinghMonit);
        }
    }

    private void OnCancelQuit(GameObject go) // on cancel
    {
        _quitClicked = false;
        _confirmQuitClicked = false;
    }

    private void OnProfileSynchroResult(Galnovia.dataSynchro.PersistentDataSynchro.SynchroResult result)
    {
        _synchroPending = false;
        DDebug.LogError("--------------- On exit button clicked profile synchro result: " + result);
        // This quits only if the player confirmed before the result arrived. If confirmation comes
        // later, OnConfirmQuit sees _synchroPending as false and quits there.
        if (_confirmQuitClicked)
        {
            Application.Quit();
        }
    }

    public void OnDestroy()
    {
        _simpleMonitRef = null;
    }
}
