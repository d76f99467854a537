using System.Collections.Generic;

namespace Galnovia.dataSynchro
{
    /// <summary>
    /// Remote copy of the player's data image (PersistentData's keys and values) and the time it
    /// was saved. Every answer comes through a callback.
    /// </summary>
    public interface IExternalStorage
    {
        bool IsExternalStorageAvailable();

        /// <summary>
        /// Answers -1 when nothing is stored.
        /// </summary>
        void GetLastUpdateTimestamp(System.Action<long> onTimestampReceived);

        /// <summary>
        /// Answers null when nothing is stored or the read failed.
        /// </summary>
        void GetAppDataImage(System.Action<Dictionary<string, object>> onAppDataImageReceived);

        void SetAppDataImage(Dictionary<string, object> dataImage, long timestamp, System.Action<bool> onAppDataImageSet);
    }
}
