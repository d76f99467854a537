/*
 * Shows a modal download bar while asset bundles download, mixing timed fake progress with the
 * real count of queued bundles. StartDownload activates the registered instance and runs one
 * coroutine that blocks menus and popups, moves the bar through several phases, and then resets
 * everything. A second coroutine polls for download errors every half second; on an error it
 * resets state and shows a confirmation popup. The progress text is a made-up kB figure based on
 * the bundle count. ResetDownloaderState stops the coroutines, unblocks input and hides the bar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;

namespace Gun.SimpleComponents
{
    public class DownloadProgressBar : MonoBehaviour
    {
        /// <summary>
        /// Set by the latest Awake and cleared on destroy; the static methods reach the bar only
        /// through it.
        /// </summary>
        public static DownloadProgressBar Instance;
        private const float FAKE_PROGRESS_INCREMENT = 0.0005f;
        private const float FAKE_INCREMENT_SPEED_UP = 10f;
        private const float REFRESH_RATE = 0.1f;
        /// <summary>
        /// Fake progress runs up to FIRST_THRESHOLD. Real progress is mapped onto the span from
        /// there to FINAL_THRESHOLD, and the last stretch up to 1 is filled after the downloads
        /// end.
        /// </summary>
        private const float FIRST_THRESHOLD = 0.70f;
        private const float FINAL_THRESHOLD = 0.97f;
        /// <summary>
        /// Each queued bundle counts as 64 kB in the text, so 5 bundles show a total of 320 kB.
        /// </summary>
        private const int FAKE_KB_PER_FILE = 64;

        [SerializeField]
        private UnityEngine.UI.Slider _ProgressBar;
        [SerializeField]
        private UnityEngine.UI.Text _ProgressDescription;
        [SerializeField]
        private AnimationCurve _ProgressCurve;
        [SerializeField]
        private WaitingAnim _DotAnimation;

        private bool downloadStarted = false;
        /// <summary>
        /// Largest queue size seen and how many of those have finished; together they turn a
        /// shrinking queue into a fraction.
        /// </summary>
        private int highestQueuedDownloadCount = 0;
        private int finishedQueuedDownloadCount = 0;
        private float lastProgressBarValue = 0;

        public float Progress
        {
            set
            {
                // Compares against the last value written through this setter, not against values
                // the fake-progress loops set directly on the slider.
                if (value > lastProgressBarValue)
                {
                    _ProgressBar.value = value;
                }
                else
                {
                    _ProgressBar.value = value + 0.0001f; // just so it changes ever so slightly, which is needed for the bars to sync
                }
                lastProgressBarValue = _ProgressBar.value;
            }
        }

        // Use this for initialization
        void Awake()
        {
            Instance = this;

            // The bar starts hidden; StartDownload activates it again.
            this.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        private void OnDisable()
        {
            // Clearing the flag lets a later StartDownload start a fresh coroutine.
            downloadStarted = false;
        }

        public static void StartDownload()
        {
            if (Instance)
            {
                Instance.gameObject.SetActive(true);
                // If a download is already running, the call only makes the bar visible.
                if(!Instance.downloadStarted)
                {
                    Instance.StartCoroutine(Instance.StartDownloadCoroutine());
                }
            }
            else
            {
                DDebug.LogError("There is no instance of DownloadProgressBar!");
            }
        }

        public IEnumerator StartDownloadCoroutine()
        {
            // Set before the error poller starts so that its loop condition holds.
            downloadStarted = true;
            StartCoroutine(CheckDownloadErrors());
            PopupCanvasBlocker.Block();
            MenuScreenBlocker.Block();
            _DotAnimation.StartAnimation(Localization.Get("downloadInProgress"));

            // first fake progress
            while (_ProgressBar.value < FIRST_THRESHOLD && AssetBundleManager.CheckProgress() >= 0)
            {
                // Each step adds 0.005, and the loop also ends once CheckProgress turns negative.
                // The wait is REFRESH_RATE divided by the curve value, so a curve value of 2
                // halves the wait to 0.05 s.
                _ProgressBar.value += FAKE_PROGRESS_INCREMENT * 10;
                UpdateProgressDescription();
                yield return new WaitForSeconds(REFRESH_RATE / _ProgressCurve.Evaluate(_ProgressBar.value));
            }

            // catch up with progress bar
            float startProgress = _ProgressBar.value;
            // startProgress is where fake progress stopped, and real progress is scaled into the
            // span that remains. From 0.70 with half the bundles done, the bar goes to 0.70 + 0.5
            // × 0.27 = 0.835.
            while (_ProgressBar.value < FINAL_THRESHOLD)
            {
                var downloadProgress = AssetBundleManager.CheckProgress();
                if (downloadProgress < 0f) // some bundles have been queued
                {
                    // While bundles are only queued, the bar keeps creeping by 0.005 each frame.
                    _ProgressBar.value += FAKE_PROGRESS_INCREMENT * 10;
                    UpdateProgressDescription();
                    yield return null;
                }
                else
                {
                    // Goes through Progress so that the bar still moves when the fraction is
                    // unchanged.
                    Progress = startProgress + UpdateProgressDescription() * (FINAL_THRESHOLD - startProgress);
                    SetProgressDescription();

                    yield return new WaitForSeconds(REFRESH_RATE);
                }
            }

            // Keeps refreshing while CheckProgress stays positive after the bar has reached
            // FINAL_THRESHOLD.
            while (AssetBundleManager.CheckProgress() > 0)
            {
                Progress = startProgress + UpdateProgressDescription() * (FINAL_THRESHOLD - startProgress);
                SetProgressDescription();

                yield return new WaitForSeconds(REFRESH_RATE);
            }

            while (_ProgressBar.value < 1f)
            {
                // Fills the rest by 0.005 per frame, about six frames from 0.97.
                _ProgressBar.value += FAKE_PROGRESS_INCREMENT * 10;
                SetProgressDescription();
                yield return null;
            }

            UpdateProgressDescription();
            ResetDownloaderState();
        }

        private IEnumerator CheckDownloadErrors()
        {
            // Polls every 0.5 s while the download flag is set; ResetDownloaderState stops this
            // coroutine as well.
            while (downloadStarted)
            {
                ShowPopupOnDownloadError();
                yield return new WaitForSeconds(0.5f);
            }
        }

        private static void ShowPopupOnDownloadError()
        {
            string bundleName, error;
            if (AssetBundleManager.GetDownloadErrors(out bundleName, out error))
            {
                // State is reset before the popup so that polling stops and the bar hides. The
                // bundle name and error are captured by the confirm handler below.
                Instance.ResetDownloaderState();

                PopupLoader.PopupDelegate<ConfirmMonit> showPopupDelegate = delegate (ConfirmMonit confirmMonit)
                {
                    // Confirming logs the error, reports it to analytics and cancels the download.
                    confirmMonit.onConfirmClick = (go) =>
                    {
						DDebug.Log("There was an error while downloading bundle " + bundleName + "(" + error + ")", LogTags.assetBundles);
                        Evt<GameAnalytics.BundleEvent, string>.Dispatch("GameAnalytics.Bundle", GameAnalytics.BundleEvent.ERROR, error);
						AssetBundleManager.CancelDownload();
                    };

                    BundleDownloadManager.Instance.ResetDownloadManager();

                    confirmMonit.Show("Download error", "There was some errors while downloading content, please check your internet connection");
                };

                PopupLoader.Instance.GetPopup(showPopupDelegate);
            }
        }

        public void ResetDownloaderState()
        {
            // Stops both the progress coroutine and the error-polling coroutine before clearing
            // the counters and hiding the bar.
            StopAllCoroutines();
            downloadStarted = false;
            PopupCanvasBlocker.Unblock();
            MenuScreenBlocker.Unblock();
            BundleDownloadManager.Instance.ResetDownloadManager();
            highestQueuedDownloadCount = 0;
            finishedQueuedDownloadCount = 0;

            // Deactivating the object also triggers OnDisable, which clears downloadStarted again.
            gameObject.SetActive(false);
            _ProgressBar.value = 0;
            _DotAnimation.StopAnimation(Localization.Get("downloadInProgress"));
        }

        private float UpdateProgressDescription()
        {
            var currentQueuedDownloadCount = AssetBundleManager.GetQueuedDownloads();
            // Read before the counters are updated, so the returned fraction reflects the previous
            // call. With a highest count of 4, 1 finished and 2 still queued, finished becomes 2
            // but the return value is 1/4 = 0.25.
            var downloadCount = Mathf.Clamp(finishedQueuedDownloadCount, 0, highestQueuedDownloadCount);

            if (currentQueuedDownloadCount > highestQueuedDownloadCount)
            {
                // When the queue exceeds any size seen so far, this difference is below zero, so
                // the finished count is left as it is. The highest count is raised after the text
                // refresh.
                var newFinishedCount = highestQueuedDownloadCount - currentQueuedDownloadCount;
                if (newFinishedCount > finishedQueuedDownloadCount)
                {
                    finishedQueuedDownloadCount = newFinishedCount;
                }
				SetProgressDescription();
				highestQueuedDownloadCount = currentQueuedDownloadCount;
            }
            else
            {
                var newFinishedCount = highestQueuedDownloadCount - currentQueuedDownloadCount;
                if (newFinishedCount > finishedQueuedDownloadCount)
                {
                    finishedQueuedDownloadCount = newFinishedCount;
                }
				SetProgressDescription();
			}

            // A highest count of 0 divides by 1, so the result is 0 instead of a division error.
            return (float)downloadCount / (highestQueuedDownloadCount <= 0 ? 1 : highestQueuedDownloadCount);
        }

        private void SetProgressDescription()
        {
            // Shows the bar's fraction of the fake total; a bar at 0.5 with 4 bundles shows 128 kB
            // / 256 kB.
            var fakeDownloadedKB = Mathf.FloorToInt(_ProgressBar.value * (highestQueuedDownloadCount * FAKE_KB_PER_FILE));
            _ProgressDescription.text = fakeDownloadedKB + " kB / " + highestQueuedDownloadCount * FAKE_KB_PER_FILE + " kB";
        }
    }
}
