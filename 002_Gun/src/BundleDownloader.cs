/*
 * Download button for one mission set: the first click starts that set's world preload and keeps
 * the screen awake, and a second click cancels it. SetBundleDownloader must supply the set and
 * completion callback before the first click.
 */
using System;
using Gun.SimpleComponents;
using UnityEngine;

public class BundleDownloader : MonoBehaviour
{

    public UILabel buttonLabel;

    private Action onFinishedDownload;
    private ChallengeMissionSet currentSet;
    private bool downloadStarted;

    public static BundleDownloader Instance;

    void Awake()
    {
        buttonLabel.text = Localization.Get("download", true);
        Instance = this;

    }

    public void SetBundleDownloader(ChallengeMissionSet set, Action onFinished)
    {
        currentSet = set;
        onFinishedDownload = onFinished;

    }

    void OnClick()
    {
        if (downloadStarted)
        {
            CancelDownload();
        }
        else
        {
            StartDownload();
        }
    }

    private void StartDownload()
    {
        // Screen sleep stays off for the whole download and returns to the system setting when it
        // finishes or is cancelled.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        buttonLabel.text = Localization.Get("confirmationcancel", true);
        downloadStarted = true;

        BundleDownloadManager.Instance.PreloadWorld(currentSet, OnDownloadFinished);
        DownloadProgressBar.StartDownload();
    }

    private void OnDownloadFinished()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        downloadStarted = false;

        // Clears downloadStarted before calling back, so the next click starts a new download; the
        // label is not reset here.
        onFinishedDownload.Invoke();
    }

    /// <summary>
    /// Restores the label that StartDownload changed to the cancel text.
    /// </summary>
    public void CancelDownload()
    {
        BundleDownloadManager.Instance.CancelPreloading();
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        buttonLabel.text = Localization.Get("download", true);

        downloadStarted = false;
    }
}
