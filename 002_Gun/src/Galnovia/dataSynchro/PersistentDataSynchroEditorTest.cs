/*
 * Simulates a remote data store and timestamp source with PlayerPrefs, answering each request
 * through a callback after a fixed half-second coroutine delay. Storage reports available only
 * once 0.5 s have passed since Start and while InternetConnection is true. SetAppDataImage stores
 * the dictionary as numbered slots per value type (int, float, string), each slot holding a key
 * and a value, with the slot counts kept in PlayerPrefs; GetAppDataImage reads those counts and
 * rebuilds one dictionary. A set first deletes the previous slots, so a get returns only the last
 * image written.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

namespace Galnovia.dataSynchro
{
    /// <summary>
    /// Dummy external storage, only for use in the unity editor
    /// </summary>
    public class PersistentDataSynchroEditorTest : MonoBehaviour, ITimestamp, IExternalStorage
    {
        /// <summary>
        /// Each simulated call waits this many seconds before its callback or flag change.
        /// </summary>
        const float EXTERNAL_STORAGE_AVAILABLE_DELAY = 0.5f;
        const float LAST_UPDATE_TIMESTAMP_DELAY = 0.5f;
        const float GET_APP_DATA_IMAGE_DELAY = 0.5f;
        const float SET_APP_DATA_IMAGE_DELAY = 0.5f;

        const string LAST_UPDATE_TIMESTAMP_KEY = "PersistentDataSynchroEditorTest.LAST_UPDATE_TIMESTAMP_KEY";
        const string INT_KEY_KEY = "SynchroTest.INT_KEY_KEY_";
        const string INT_VALUE_KEY = "SynchroTest.INT_VALUE_KEY_";
        const string FLOAT_KEY_KEY = "SynchroTest.FLOAT_KEY_KEY_";
        const string FLOAT_VALUE_KEY = "SynchroTest.FLOAT_VALUE_KEY_";
        const string STRING_KEY_KEY = "SynchroTest.STRING_KEY_KEY_";
        const string STRING_VALUE_KEY = "SynchroTest.STRING_VALUE_KEY_";

        bool _isExternalStorageAvailable;
        bool _internetAvailable = true;

        /// <summary>
        /// Switching this off makes both IsExternalStorageAvailable and IsTimestampAvailable return
        /// false, without touching stored data.
        /// </summary>
        public bool InternetConnection
        {
            get { return _internetAvailable; }
            set { _internetAvailable = value; }
        }

        public void Start()
        {
            StartCoroutine(IsExternalStorageAvailableDelay());
        }

        /// <summary>
        /// The flag is set once and never cleared here; only InternetConnection can make the
        /// storage unavailable again.
        /// </summary>
        private IEnumerator IsExternalStorageAvailableDelay()
        {
            yield return new WaitForSeconds(EXTERNAL_STORAGE_AVAILABLE_DELAY);
            _isExternalStorageAvailable = true;
        }

        public bool IsExternalStorageAvailable()
        {
            if (_isExternalStorageAvailable && _internetAvailable)
            {
                return true;
            }

            return false;
        }

        public void GetLastUpdateTimestamp(System.Action<long> onTimestampReceived)
        {
            StartCoroutine(GetLastUpdateTimestampDelay(onTimestampReceived));
        }

        private IEnumerator GetLastUpdateTimestampDelay(System.Action<long> onTimestampReceived)
        {
            yield return new WaitForSeconds(LAST_UPDATE_TIMESTAMP_DELAY);
            long timestamp;
            // A missing entry yields -1; text that fails to parse leaves the out value at 0.
            long.TryParse(PlayerPrefs.GetString(LAST_UPDATE_TIMESTAMP_KEY, (-1).ToString()), out timestamp);
            onTimestampReceived(timestamp);
        }

        public void GetAppDataImage(System.Action<Dictionary<string, object>> onAppDataImageReceived)
        {
            StartCoroutine(GetAppDataImageDelay(onAppDataImageReceived));
        }

        private IEnumerator GetAppDataImageDelay(System.Action<Dictionary<string, object>> onAppDataImageReceived)
        {
            yield return new WaitForSeconds(GET_APP_DATA_IMAGE_DELAY);
            Dictionary<string, object> dataImage = new Dictionary<string, object>();
            // Slots with no stored key fall under this name; Dictionary.Add throws if two slots
            // give the same key, even across types, and the callback is then not called.
            string KeyToNotifyIfNotFound = "error_never_set";
            // Ints, floats and strings are read in that order, each loop bounded by the count
            // saved by the last set.
            int numObjectsToRead = NumIntObjects;
            for (int i = 0; i < numObjectsToRead; i++)
            {
                dataImage.Add(PlayerPrefs.GetString(INT_KEY_KEY + i, KeyToNotifyIfNotFound), PlayerPrefs.GetInt(INT_VALUE_KEY + i, -1));
            }

            numObjectsToRead = NumFloatObjects;
            for (int i = 0; i < numObjectsToRead; i++)
            {
                dataImage.Add(PlayerPrefs.GetString(FLOAT_KEY_KEY + i, KeyToNotifyIfNotFound), PlayerPrefs.GetFloat(FLOAT_VALUE_KEY + i, -1));
            }

            numObjectsToRead = NumStringObjects;
            for (int i = 0; i < numObjectsToRead; i++)
            {
                dataImage.Add(PlayerPrefs.GetString(STRING_KEY_KEY + i, KeyToNotifyIfNotFound), PlayerPrefs.GetString(STRING_VALUE_KEY + i, KeyToNotifyIfNotFound));
            }

            onAppDataImageReceived(dataImage);
        }

        public void SetAppDataImage(Dictionary<string, object> dataImage, long timestamp, System.Action<bool> onAppDataImageSet)
        {
            StartCoroutine(SetAppDataImageDelay(dataImage, timestamp, onAppDataImageSet));
        }

        private IEnumerator SetAppDataImageDelay(Dictionary<string, object> dataImage, long timestamp, System.Action<bool> onAppDataImageSet)
        {
            yield return new WaitForSeconds(SET_APP_DATA_IMAGE_DELAY);
            // The timestamp is saved before any slot is written.
            PlayerPrefs.SetString(LAST_UPDATE_TIMESTAMP_KEY, timestamp.ToString());
            // Must run before the loop: it clears slots using the old counts, so leftovers from a
            // larger earlier image cannot be read back.
            DeleteAll();
            int numIntCounter = 0;
            int numFloatCounter = 0;
            int numStringCounter = 0;
            foreach (KeyValuePair<string, object> item in dataImage)
            {
                var dataValue = item.Value;
                // Types must match exactly, so a boxed long, double or bool reaches the throw
                // below and a null value throws at GetType; the counts then stay at 0 from
                // DeleteAll, so the partial write reads back as empty, and the callback is not
                // called.
                if (dataValue.GetType() == typeof(int))
                {
                    PlayerPrefs.SetString(INT_KEY_KEY + numIntCounter, item.Key);
                    PlayerPrefs.SetInt(INT_VALUE_KEY + numIntCounter, (int)dataValue);
                    numIntCounter++;
                }
                else if (dataValue.GetType() == typeof(float))
                {
                    PlayerPrefs.SetString(FLOAT_KEY_KEY + numFloatCounter, item.Key);
                    PlayerPrefs.SetFloat(FLOAT_VALUE_KEY + numFloatCounter, (float)dataValue);
                    numFloatCounter++;
                }
                else if (dataValue.GetType() == typeof(string))
                {
                    PlayerPrefs.SetString(STRING_KEY_KEY + numStringCounter, item.Key);
                    PlayerPrefs.SetString(STRING_VALUE_KEY + numStringCounter, (string)dataValue);
                    numStringCounter++;
                }
                else
                {
                    throw new System.Exception("Only string int and float can be saved in test mode");
                }
            }

            // Counts are saved only after all slots; e.g. {a:1, b:2.5f, c:"x"} fills int, float
            // and string slot 0 and sets each count to 1.
            NumIntObjects = numIntCounter;
            NumFloatObjects = numFloatCounter;
            NumStringObjects = numStringCounter;
            onAppDataImageSet(true);
        }

        /// <summary>
        /// Relies on the saved counts to know which slot keys exist, then resets all counts to 0.
        /// </summary>
        private void DeleteAll()
        {
            int numIntObjectsToDelete = NumIntObjects;
            for (int i = 0; i < numIntObjectsToDelete; i++)
            {
                PlayerPrefs.DeleteKey(INT_KEY_KEY + i);
                PlayerPrefs.DeleteKey(INT_VALUE_KEY + i);
            }
            int numFloatObjectsToDelete = NumFloatObjects;
            for (int i = 0; i < numFloatObjectsToDelete; i++)
            {
                PlayerPrefs.DeleteKey(FLOAT_KEY_KEY + i);
                PlayerPrefs.DeleteKey(FLOAT_VALUE_KEY + i);
            }
            int numStringObjectsToDelete = NumStringObjects;
            for (int i = 0; i < numStringObjectsToDelete; i++)
            {
                PlayerPrefs.DeleteKey(STRING_KEY_KEY + i);
                PlayerPrefs.DeleteKey(STRING_VALUE_KEY + i);
            }
            NumIntObjects = 0;
            NumFloatObjects = 0;
            NumStringObjects = 0;
        }

        /// <summary>
        /// Slot counts live in PlayerPrefs, so they outlast the component and a later session reads
        /// the same image.
        /// </summary>
        private int NumIntObjects
        {
            get
            {
                return PlayerPrefs.GetInt("PersistentDataSynchroEditorTest.numintvalues", 0);
            }

            set
            {
                PlayerPrefs.SetInt("PersistentDataSynchroEditorTest.numintvalues", value);
            }
        }
        private int NumFloatObjects
        {
            get
            {
                return PlayerPrefs.GetInt("PersistentDataSynchroEditorTest.NumFloatObjects", 0);
            }

            set
            {
                PlayerPrefs.SetInt("PersistentDataSynchroEditorTest.NumFloatObjects", value);
            }
        }
        private int NumStringObjects
        {
            get
            {
                return PlayerPrefs.GetInt("PersistentDataSynchroEditorTest.NumStringObjects", 0);
            }
            set
            {
                PlayerPrefs.SetInt("PersistentDataSynchroEditorTest.NumStringObjects", value);
            }
        }

        /// <summary>
        /// Depends only on the InternetConnection flag, not on whether GetTimestamp has a synced
        /// value.
        /// </summary>
        public bool IsTimestampAvailable()
        {
            if (_internetAvailable) return true;
            else return false;
        }

        /// <summary>
        /// Returns -1 until the GetTimeStamp singleton reports it is synced.
        /// </summary>
        public long GetTimestamp()
        {
            if (MonoSingleton<GetTimeStamp>.instance.IsSync)
            {
                return MonoSingleton<GetTimeStamp>.instance.RawTimeStamp;
            }
            else
            {
                return -1;
            }

        }
    }
}
