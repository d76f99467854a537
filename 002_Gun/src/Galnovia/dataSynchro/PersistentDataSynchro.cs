/*
 * Keeps the game's locally saved data in step with an external store by comparing three
 * timestamps: when the external copy was last written, when local data last changed, and when the
 * two last matched. Awake picks up the timestamp supplier and the storage from the same
 * GameObject. Start then keeps a supplier timestamp refreshed and periodically stamps local edits
 * into PlayerPrefs. SynchronizeData asks the store for its timestamp, and ResolveDataSynchro then
 * picks a pull, a push, a conflict or no action. The pending flags, one shared timeout coroutine
 * and the stored callback _onSynchroResult allow only one push and one pull at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Galnovia.dataSynchro
{
	public class PersistentDataSynchro : UnityHelpers.MonoSingleton<PersistentDataSynchro>
	{
		public enum SynchroResult
		{
			externalDataImagePulled = 2,
			localDataImagePushed = 3,
			neverPlayedBefore = 4,
			dataAlreadySynchronized = 5,
			conflictExternalAndLocalDataChanged = 6,
			conflictCantTellWhenLocalWasChanged = 7,
			failedNoTimestamp = 8,
			failedExternalSave = 9,
			failedExternalRead = 10,
			failedExternalStorageNotAvailable = 11,
			failedNotInitialized = 12,
			failedExternalDataEmpty = 13,
			failedSynchroPending = 14,
			failedPushingPending = 15,
			failedPullingPending = 16,
			failedSynchroTimeout = 17,
			failedPullTimeout = 18,
			failedPushTimeout = 19
		}

		private const float GET_TIMESTAMP_INTERVAL = 5f;

		private const float INITIALIZATION_INTERVAL = 5f;

		private const float TIMESTAMP_SYNCHRONIZATION_INTERVAL = 30f;

		private const float SAVE_LOCAL_DATA_TIMESTAMP_INTERVAL = 10f;

		private const float FIRST_SAVE_LOCAL_DATA_TIMESTAMP_INTERVAL = 1f;

		private const long TIMESTAMP_NEVER_SET = -1L;

		/// <summary>
		/// PlayerPrefs key holding the local data's last-change timestamp, stored as a decimal
		/// string; the other two keys hold the unknown-change flag and the last synchronization
		/// timestamp.
		/// </summary>
		private const string LOCAL_DATA_TIMESTAMP_KEY = "PersistentData.timestamp";

		private const string LOCAL_DATA_UNKNOWN_TIMESTAMP_KEY = "PersistentData.unknownTimestamp";

		private const string LAST_SYNCHRONIZATION_TIMESTAMP_KEY = "PersistentData.synchroTimestamp";

		private ITimestamp _timestampSupplier;

		private IExternalStorage _externalStorage;

		private bool _initialized;

		/// <summary>
		/// Cached copy of the flag as last written this session; it starts at -1, so the first
		/// assignment of either value always writes to PlayerPrefs.
		/// </summary>
		private int _localDataTimestampUnknown = -1;

		/// <summary>
		/// Callback of the synchronization in flight. TriggerSynchroResultHandler calls it once and
		/// then clears it, so ResolveDataSynchro can hand it on to a push or pull without it firing
		/// twice.
		/// </summary>
		private System.Action<SynchroResult> _onSynchroResult;

		private bool _pullingDataPending;

		private bool _pushingDataPending;

		private bool _synchroPending;

		/// <summary>
		/// Latest value from the timestamp supplier, or -1 until one arrives; push refuses to run
		/// while it is negative.
		/// </summary>
		private long _lastTimestamp = -1L;

		/// <summary>
		/// realtimeSinceStartup at the moment _lastTimestamp last increased; CalculateCurrTimestamp
		/// extrapolates from it.
		/// </summary>
		private float _timeTimestampReceived = -1f;

		/// <summary>
		/// Last PersistentData change time that has already been stamped, so the same change is not
		/// stamped twice.
		/// </summary>
		private float _lastTimeDataChanged = -1f;

		private long _lastExternalDataTimestamp = -1L;

		private Coroutine _timeoutCoroutine;

		/// <summary>
		/// Set by the timeout coroutine so that storage callbacks arriving later drop their result
		/// instead of reporting a second outcome.
		/// </summary>
		private bool _processTimedOut;

		/// <summary>
		/// The getter reads PlayerPrefs each time. The setter writes only when the cached value
		/// differs, to avoid a write on every stamping pass.
		/// </summary>
		private bool LocalDataTimestampUnknown
		{
			get
			{
				return PlayerPrefs.GetInt("PersistentData.unknownTimestamp", 0) == 1;
			}
			set
			{
				if (value)
				{
					if (_localDataTimestampUnknown != 1)
					{
						_localDataTimestampUnknown = 1;
						PlayerPrefs.SetInt("PersistentData.unknownTimestamp", _localDataTimestampUnknown);
					}
				}
				else if (_localDataTimestampUnknown != 0)
				{
					_localDataTimestampUnknown = 0;
					PlayerPrefs.SetInt("PersistentData.unknownTimestamp", _localDataTimestampUnknown);
				}
			}
		}

		public bool IsReady
		{
			get
			{
				// Requires a supplier timestamp above zero, not only a nonnegative one.
				return _initialized && _lastTimestamp > 0;
			}
		}

		public void OnApplicationPause(bool pause)
		{
			if (pause)
			{
				// Stamps any pending change and flushes PlayerPrefs to disk, because the app may
				// be killed while it is paused.
				SaveLastLocalDataChangeTimestamp();
				PlayerPrefs.Save();
			}
		}

		public void Awake()
		{
			Object.DontDestroyOnLoad(this);
			_timestampSupplier = GetComponent<ITimestamp>();
			_externalStorage = GetComponent<IExternalStorage>();
			// Both fields were just assigned, so Initialize only decides whether to set
			// _initialized; it stays false if either component is missing.
			Initialize(_timestampSupplier, _externalStorage);
		}

		public IEnumerator Start()
		{
			while (!_initialized)
			{
				Debug.LogError("PersistentDataSynchro not initialized");
				yield return new WaitForSeconds(5f);
			}
			// Yielding on GetTimestamp waits through its first pass, including its trailing
			// 30-second pause. Repeated stamping therefore begins about 30 seconds after the first
			// timestamp arrives.
			yield return StartCoroutine(GetTimestamp());
			StartCoroutine(SaveLocalDataTimestampRepetitively());
		}

		public void OnDestroy()
		{
			Debug.LogError("PersistentDataSynchro should never be destroyed.");
		}

		public void Initialize(ITimestamp timestampSupplier, IExternalStorage externalStorage)
		{
			if (!_initialized)
			{
				if (timestampSupplier != null)
				{
					_timestampSupplier = timestampSupplier;
				}
				if (externalStorage != null)
				{
					_externalStorage = externalStorage;
				}
				// A missing argument leaves the earlier value in place, and initialization can
				// then be retried with both arguments.
				if (timestampSupplier != null && externalStorage != null)
				{
					_initialized = true;
				}
			}
		}

		public void SynchronizeData(System.Action<SynchroResult> onSynchroResult, float timoutSecs)
		{
			if (!CheckForInitialization(onSynchroResult, "Cant synchronize data as PersistentDataSynchro is not initialized"))
			{
				return;
			}
			if (!CheckForExternalStorageAvailability(onSynchroResult, "Trying to synchronize app data with external source but external storage is not available"))
			{
				return;
			}
			// Each rejection reports through the caller's handler and leaves all state unchanged.
			if (_synchroPending)
			{
				TriggerSynchroResultHandlerAndError(SynchroResult.failedSynchroPending, onSynchroResult, "Trying to synchronize app data but there is already synchro request pending results");
				return;
			}
			if (_pushingDataPending)
			{
				TriggerSynchroResultHandlerAndError(SynchroResult.failedPushingPending, onSynchroResult, "Trying to synchronize app data but there is a push request pending results");
				return;
			}
			if (_pullingDataPending)
			{
				TriggerSynchroResultHandlerAndError(SynchroResult.failedPullingPending, onSynchroResult, "Trying to synchronize app data but there is a pull request pending results");
				return;
			}
			_processTimedOut = false;
			if (timoutSecs > 0f)
			{
				KillProcessTimeout();
				// When the timeout fires, it releases every pending flag. If a pull was under way,
				// it also turns caching off and flushes what was cached. The push or pull that
				// ResolveDataSynchro starts is given -1, so this one timer covers the whole
				// synchronization.
				_timeoutCoroutine = StartCoroutine(TimeoutCoroutine(timoutSecs, delegate
				{
					_synchroPending = false;
					_pushingDataPending = false;
					if (_pullingDataPending)
					{
						PersistentData.CacheAllData = false;
						PersistentData.FlushCachedData();
					}
					_pullingDataPending = false;
					TriggerSynchroResultHandler(SynchroResult.failedSynchroTimeout, onSynchroResult);
				}));
			}
			_synchroPending = true;
			_onSynchroResult = onSynchroResult;
			// OnExternalDataTimestampReceived continues the process once the store replies.
			_externalStorage.GetLastUpdateTimestamp(OnExternalDataTimestampReceived);
		}

		public void PushAppDataToExternalDataStore(System.Action<SynchroResult> onPushResult, float timoutSecs)
		{
			if (!CheckForInitialization(onPushResult, "Cant push data to external storage as PersistentDataSynchro is not initialized"))
			{
				return;
			}
			if (!CheckForExternalStorageAvailability(onPushResult, "Trying to push app data to external storage but it's not available"))
			{
				return;
			}
			if (_pushingDataPending)
			{
				TriggerSynchroResultHandlerAndError(SynchroResult.failedPushingPending, onPushResult, "Trying to push app data to external source but there is already push request pending results");
				return;
			}
			if (_pullingDataPending)
			{
				TriggerSynchroResultHandlerAndError(SynchroResult.failedPullingPending, onPushResult, "Trying to push data to external storage but there is a pull request pending results");
				return;
			}
			// Without a supplier timestamp the upload could not be stamped. When called as part of
			// a synchronization, that synchronization is ended here too.
			if (_lastTimestamp < 0)
			{
				if (_synchroPending)
				{
					KillProcessTimeout();
					_synchroPending = false;
				}
				TriggerSynchroResultHandlerAndError(SynchroResult.failedNoTimestamp, onPushResult, "Trying to synchronize app data with external source but no access to timestamp");
				return;
			}
			_pushingDataPending = true;
			// Flushes PlayerPrefs and stamps the latest change before the image is read, so the
			// upload and the local timestamp agree.
			PlayerPrefs.Save();
			SaveLastLocalDataChangeTimestamp();
			long currentTimestamp = CalculateCurrTimestamp();
			_processTimedOut = false;
			if (timoutSecs > 0f)
			{
				KillProcessTimeout();
				_timeoutCoroutine = StartCoroutine(TimeoutCoroutine(timoutSecs, delegate
				{
					_pushingDataPending = false;
					TriggerSynchroResultHandler(SynchroResult.failedPushTimeout, onPushResult);
				}));
			}
			SetDebugLog("------ start pushing, currentTimestamp = " + currentTimestamp);
			_externalStorage.SetAppDataImage(PersistentData.GetWholeSavedData(), currentTimestamp, delegate(bool success)
			{
				// Both flags are released even after a timeout, but the result is then dropped
				// because the timeout handler has already reported.
				_pushingDataPending = false;
				_synchroPending = false;
				if (!_processTimedOut)
				{
					KillProcessTimeout();
					if (success)
					{
						SetDebugLog("------ finished pushing, currentTimestamp = " + currentTimestamp);
						// The upload time becomes the last synchronization timestamp. The local
						// timestamp then no longer exceeds it unless something changed while the
						// upload was running, which the next call stamps.
						SaveLastSynchroTimestamp(currentTimestamp);
						SaveLastLocalDataChangeTimestamp();
						TriggerSynchroResultHandler(SynchroResult.localDataImagePushed, onPushResult);
					}
					else
					{
						TriggerSynchroResultHandler(SynchroResult.failedExternalSave, onPushResult);
					}
				}
			});
		}

		public void PullAppDataFromExternalDataStore(System.Action<SynchroResult> onPullResult, float timoutSecs, long externalDataTimestamp = -1L)
		{
			if (!CheckForInitialization(onPullResult, "Cant pull data from external storage as PersistentDataSynchro is not initialized"))
			{
				return;
			}
			if (!CheckForExternalStorageAvailability(onPullResult, "Trying to pull app data from external storage but it's not available"))
			{
				return;
			}
			if (_pullingDataPending)
			{
				TriggerSynchroResultHandlerAndError(SynchroResult.failedPullingPending, onPullResult, "Trying to pull data from external storage but there is already pull request pending results");
				return;
			}
			if (_pushingDataPending)
			{
				TriggerSynchroResultHandlerAndError(SynchroResult.failedPushingPending, onPullResult, "Trying to pull data from external source but there is a push request pending results");
				return;
			}
			_pullingDataPending = true;
			// Caching stays on until the image arrives; the timeout handler and the arrival
			// handler both turn it off again.
			PersistentData.CacheAllData = true;
			_processTimedOut = false;
			if (timoutSecs > 0f)
			{
				KillProcessTimeout();
				_timeoutCoroutine = StartCoroutine(TimeoutCoroutine(timoutSecs, delegate
				{
					_pullingDataPending = false;
					PersistentData.CacheAllData = false;
					PersistentData.FlushCachedData();
					TriggerSynchroResultHandler(SynchroResult.failedPullTimeout, onPullResult);
				}));
			}
			// With no known external timestamp, the pull first asks for one.
			// OnExternalDataTimestampOnlyForPullReceived then re-enters this method with it.
			if (externalDataTimestamp < 0)
			{
				_onSynchroResult = onPullResult;
				_externalStorage.GetLastUpdateTimestamp(OnExternalDataTimestampOnlyForPullReceived);
				return;
			}
			SetDebugLog("------ start pulling, localTimestamp = " + externalDataTimestamp);
			_externalStorage.GetAppDataImage(delegate (Dictionary<string, object> data)
			{
				PersistentData.CacheAllData = false;
				_pullingDataPending = false;
				_synchroPending = false;
				if (!_processTimedOut)
				{
					KillProcessTimeout();
					if (data == null)
					{
						TriggerSynchroResultHandler(SynchroResult.failedExternalDataEmpty, onPullResult);
						return;
					}
					try
					{
						// Replaces all local data with the image and records the external
						// timestamp as both the synchronization and the local timestamp. The next
						// synchronization then sees equal values and reports
						// dataAlreadySynchronized.
						PersistentData.DeleteAll();
						PersistentData.SetDataImage(data);
						SaveLastSynchroTimestamp(externalDataTimestamp);
						SaveLocalDataTimestamp(externalDataTimestamp);
						PlayerPrefs.Save();
						TriggerSynchroResultHandler(SynchroResult.externalDataImagePulled, onPullResult);
						SetDebugLog("------ finished pulling, localTimestamp = " + externalDataTimestamp);
					}
					catch (System.Exception ex)
					{
						Debug.LogError("Pulling data from external storage failed with:\n" + ex.Message);
						TriggerSynchroResultHandler(SynchroResult.failedExternalRead, onPullResult);
					}
					// When flushing reports true, the flushed writes are stamped as a local
					// change. Otherwise the change time set by the image load is recorded as
					// already handled, so the repeated stamping does not treat the pulled data as
					// a local edit.
					if (PersistentData.FlushCachedData())
					{
						SaveLastLocalDataChangeTimestamp();
					}
					else
					{
						_lastTimeDataChanged = PersistentData.GetLastTimeDataWasChanged();
					}
				}
			});
		}

		/// <summary>
		/// With all three keys gone, the next synchronization sees local -1 with the unknown flag
		/// cleared and pulls, or reports neverPlayedBefore when the store is empty too.
		/// </summary>
		public void ClearAll()
		{
			PersistentData.DeleteAll();
			PlayerPrefs.DeleteKey("PersistentData.timestamp");
			PlayerPrefs.DeleteKey("PersistentData.unknownTimestamp");
			PlayerPrefs.DeleteKey("PersistentData.synchroTimestamp");
		}

		public long GetLastExternalDataTimestamp()
		{
			return _lastExternalDataTimestamp;
		}

		/// <summary>
		/// A synchronization timestamp of -2 lies below any stored timestamp. Example: external
		/// 1200 and local 1150 then both exceed -2, so ResolveDataSynchro reports
		/// conflictExternalAndLocalDataChanged.
		/// </summary>
		public void ForceConflict()
		{
			SaveLastSynchroTimestamp(-2L);
		}

		private IEnumerator TimeoutCoroutine(float timeoutSecs, System.Action onTimeoutResult)
		{
			yield return new WaitForSeconds(timeoutSecs);
			// KillProcessTimeout resets _processTimedOut to false, so the flag has to be set after
			// it, not before.
			KillProcessTimeout();
			_processTimedOut = true;
			onTimeoutResult();
		}

		private IEnumerator GetTimestamp()
		{
			while (!_timestampSupplier.IsTimestampAvailable())
			{
				yield return new WaitForSeconds(5f);
			}
			long lastTimestamp = _lastTimestamp;
			// Polls every 5 seconds until the supplier gives a nonnegative value.
			while ((_lastTimestamp = _timestampSupplier.GetTimestamp()) < 0)
			{
				yield return new WaitForSeconds(5f);
			}
			// The receive time is reset only when the value grew. A supplier that repeats the same
			// value therefore keeps the extrapolation running from the original moment.
			if (lastTimestamp < _lastTimestamp)
			{
				_timeTimestampReceived = Time.realtimeSinceStartup;
			}
			yield return new WaitForSeconds(30f);
			// Starts a fresh coroutine for the next refresh, so this one ends and Start's yield on
			// it returns.
			StartCoroutine(GetTimestamp());
		}

		private long CalculateCurrTimestamp()
		{
			if (_lastTimestamp < 0)
			{
				return _lastTimestamp;
			}
			// Treats the timestamp as seconds. Example: 1000 received at 50.0s, now 62.4s, gives
			// 1000 + Convert.ToInt64(12.4) = 1012.
			long currTimestamp = _lastTimestamp + System.Convert.ToInt64(Time.realtimeSinceStartup - _timeTimestampReceived);
			return currTimestamp;
		}

		private IEnumerator SaveLocalDataTimestampRepetitively()
		{
			bool changed = SaveLastLocalDataChangeTimestamp();
			// Rechecks after 1 second when nothing was stamped and after 10 seconds when something
			// was.
			float interval = ((!changed) ? 1f : 10f);
			yield return new WaitForSeconds(interval);
			StartCoroutine(SaveLocalDataTimestampRepetitively());
		}

		private bool SaveLastLocalDataChangeTimestamp()
		{
			float lastTimeDataChanged = PersistentData.GetLastTimeDataWasChanged();
			if (lastTimeDataChanged >= 0f && _lastTimeDataChanged != lastTimeDataChanged)
			{
				long currTimestamp = CalculateCurrTimestamp();
				if (currTimestamp >= 0)
				{
					// Example: current 1012 at 62.4s with the change at 58.0s gives 1012 -
					// (long)4.4 = 1008.
					long lastDataChangeTimestamp = currTimestamp - (long)(Time.realtimeSinceStartup - lastTimeDataChanged);
					SaveLocalDataTimestamp(lastDataChangeTimestamp);
					LocalDataTimestampUnknown = false;
					_lastTimeDataChanged = lastTimeDataChanged;
					return true;
				}
				// With no clock yet, the change is flagged as unknown and _lastTimeDataChanged is
				// left unchanged, so a later pass retries once a timestamp exists.
				LocalDataTimestampUnknown = true;
			}
			return false;
		}

		private void SaveLocalDataTimestamp(long timestamp)
		{
			PlayerPrefs.SetString("PersistentData.timestamp", timestamp.ToString());
		}

		private void SaveLastSynchroTimestamp(long timestamp)
		{
			_lastExternalDataTimestamp = timestamp;
			PlayerPrefs.SetString("PersistentData.synchroTimestamp", timestamp.ToString());
		}

		private void OnExternalDataTimestampReceived(long timestamp)
		{
			// Recorded even after a timeout, but the synchronization only continues while it is
			// still live.
			_lastExternalDataTimestamp = timestamp;
			if (!_processTimedOut)
			{
				SaveLastLocalDataChangeTimestamp();
				long localDataTimestamp = GetLocalDataTimestamp();
				long lastSynchroTimestamp = GetLastSynchroTimestamp();
				ResolveDataSynchro(timestamp, localDataTimestamp, lastSynchroTimestamp);
			}
		}

		private void OnExternalDataTimestampOnlyForPullReceived(long timestamp)
		{
			_lastExternalDataTimestamp = timestamp;
			if (!_processTimedOut)
			{
				// Clears the flag so the re-entrant call passes its own pending check. Passing -1
				// keeps the timeout started by the first call.
				_pullingDataPending = false;
				PullAppDataFromExternalDataStore(_onSynchroResult, -1f, timestamp);
				_onSynchroResult = null;
			}
		}

		private void ResolveDataSynchro(long externalDataTimestamp, long localDataTimestamp, long lastSynchroTimestamp)
		{
			// Timestamps of -1 mean never set.
			Debug.LogError("--------- lastSynchroTimestamp = " + lastSynchroTimestamp + " externalDataTimestamp = " + externalDataTimestamp + "  localDataTimestamp = " + localDataTimestamp);
			if (externalDataTimestamp == -1 && localDataTimestamp == -1)
			{
				KillProcessTimeout();
				_synchroPending = false;
				TriggerSynchroResultHandler(SynchroResult.neverPlayedBefore);
			}
			else if (localDataTimestamp == -1 && !LocalDataTimestampUnknown)
			{
				PullAppDataFromExternalDataStore(_onSynchroResult, -1f, externalDataTimestamp);
			}
			else if (externalDataTimestamp == -1)
			{
				PushAppDataToExternalDataStore(_onSynchroResult, -1f);
			}
			else if (externalDataTimestamp > lastSynchroTimestamp)
			{
				if (localDataTimestamp > lastSynchroTimestamp)
				{
					KillProcessTimeout();
					_synchroPending = false;
					TriggerSynchroResultHandler(SynchroResult.conflictExternalAndLocalDataChanged);
				}
				else if (LocalDataTimestampUnknown)
				{
					KillProcessTimeout();
					_synchroPending = false;
					TriggerSynchroResultHandler(SynchroResult.conflictCantTellWhenLocalWasChanged);
				}
				else
				{
					PullAppDataFromExternalDataStore(_onSynchroResult, -1f, externalDataTimestamp);
				}
			}
			else if (externalDataTimestamp < lastSynchroTimestamp)
			{
				Debug.LogError("Sth went wrong as last synchronization timestamp is greater than external data timestamp");
				PushAppDataToExternalDataStore(_onSynchroResult, -1f);
			}
			else if (localDataTimestamp > lastSynchroTimestamp)
			{
				PushAppDataToExternalDataStore(_onSynchroResult, -1f);
			}
			else if (externalDataTimestamp == lastSynchroTimestamp)
			{
				KillProcessTimeout();
				_synchroPending = false;
				TriggerSynchroResultHandler(SynchroResult.dataAlreadySynchronized);
			}
			else
			{
				PushAppDataToExternalDataStore(_onSynchroResult, -1f);
			}
		}

		private void TriggerSynchroResultHandler(SynchroResult result, System.Action<SynchroResult> customHandler = null)
		{
			// When the stored callback is passed back in, it is called and cleared. Otherwise an
			// explicit handler is called, and only without one does the stored callback receive
			// the result.
			if (customHandler == _onSynchroResult && _onSynchroResult != null)
			{
				_onSynchroResult(result);
				_onSynchroResult = null;
			}
			else if (customHandler != null)
			{
				customHandler(result);
			}
			else if (_onSynchroResult != null)
			{
				_onSynchroResult(result);
				_onSynchroResult = null;
			}
		}

		private long GetLocalDataTimestamp()
		{
			long timestamp;
			// A missing key gives -1. An unparseable string makes TryParse yield 0, which is not
			// treated as never set.
			long.TryParse(PlayerPrefs.GetString("PersistentData.timestamp", (-1).ToString()), out timestamp);
			return timestamp;
		}

		private long GetLastSynchroTimestamp()
		{
			long timestamp;
			long.TryParse(PlayerPrefs.GetString("PersistentData.synchroTimestamp", (-1).ToString()), out timestamp);
			return timestamp;
		}

		private bool CheckForInitialization(System.Action<SynchroResult> resultHandler, string errorMessage = "")
		{
			if (!_initialized)
			{
				if (string.IsNullOrEmpty(errorMessage))
				{
					errorMessage = "PersistentDataSynchro not initialized";
				}
				Debug.LogError(errorMessage);
				TriggerSynchroResultHandler(SynchroResult.failedNotInitialized, resultHandler);
				return false;
			}
			return true;
		}

		private bool CheckForExternalStorageAvailability(System.Action<SynchroResult> resultHandler, string errorMessage = "")
		{
			if (_externalStorage != null && _externalStorage.IsExternalStorageAvailable())
			{
				return true;
			}
			if (string.IsNullOrEmpty(errorMessage))
			{
				errorMessage = "External storage not available";
			}
			// Unlike the other checks, this one logs at normal level rather than as an error.
			Debug.Log(errorMessage);
			TriggerSynchroResultHandler(SynchroResult.failedExternalStorageNotAvailable, resultHandler);
			return false;
		}

		private void TriggerSynchroResultHandlerAndError(SynchroResult result, System.Action<SynchroResult> resultHandler, string errorMessage = "")
		{
			if (!string.IsNullOrEmpty(errorMessage))
			{
				Debug.LogError(errorMessage);
			}
			TriggerSynchroResultHandler(result, resultHandler);
		}

		private void KillProcessTimeout()
		{
			if (_timeoutCoroutine != null)
			{
				StopCoroutine(_timeoutCoroutine);
				_timeoutCoroutine = null;
			}
			// Also clears the timed-out flag, so a new process is not blocked by an earlier
			// timeout.
			_processTimedOut = false;
		}

		private static void SetDebugLog(string message)
		{
		}
	}
}
