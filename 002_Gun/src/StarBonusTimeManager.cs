/*
 * Tracks the star bonus cooldown as absolute end timestamps in seconds, saved encrypted and cached
 * in static fields. The server timestamp is used when its key exists and DailyChallengeController
 * reports sync. Otherwise the local timestamp is compared with local time. Time remaining is the
 * end timestamp minus the current time, in a clamped and an unclamped form. ResetTimer writes a
 * new end time from now plus the configured duration, corrected by how far the previous cooldown
 * overran. A second pair of keys and cached properties for star collection follows the same
 * read-once, write-through pattern.
 */
using System;
using UnityEngine;
using JsonFx.Json;
using Galnovia;

using DateTime = System.DateTime;

public class StarBonusTimeManager : MonoBehaviour
{
    public const string  SERVER_TIMESTAMP_KEY = "StarBonusTimer.ServerTimestamp";//timestamp useCountDown/do odliczania;
    public const string  LOCAL_TIMESTAMP_KEY  = "StarBonusTimer.LocalTimestamp";//timestamp to show;

    public const string  SERVER_TIMESTAMP_STARCOLLECT_KEY = "StarBonusTimer.ServerTimestampStarCollect";//timestamp  starCollect box  useCountDown;
    public const string  LOCAL_TIMESTAMP_STARCOLLECT_KEY  = "StarBonusTimer.LocalTimestampStarCollect";//timestamp starCollect box show;

    /// <summary>
    /// -1 marks a cache as not yet loaded, and each getter reloads while its cache is negative.
    /// </summary>
    private static long  _cachedServerTimestamp            = -1;
    private static long  _cachedServerTimestampStarCollect = -1;

    private static long _cachedLocalTimestamp            = -1;
    private static long _cachedLocalTimestampStarCollect = -1;


    // Używany do odliczania;
    public static int TimeUntilNextBonus
    {
        get
        {
            // Clamped to the range 0 to TimeToNextStarBonus. With an end of 1000, a current time
            // of 900 and a duration of 60, the difference of 100 gives 60, and a past end gives 0.
            return UseServerTimeStamp
                ?  Mathf.Clamp((int)(ActiveTimestamp - DailyChallengeController.serverTime), 0, UserPreferences.TimeToNextStarBonus)
                :  Mathf.Clamp((int)(ActiveTimestamp - DailyChallengeController.localTime), 0, UserPreferences.TimeToNextStarBonus);
        }
    }

    public static int TimeUntilNextBonusUnclamped
    {
        get
        {
            // Returns 0 early so that reading the unclamped value never creates a timestamp.
            if (!UseServerTimeStamp && !PersistentData.HasKey(LOCAL_TIMESTAMP_KEY))
            {
                return 0;
            }

            return UseServerTimeStamp
                ?  (int)(ActiveTimestamp - DailyChallengeController.serverTime)
                :  (int)(ActiveTimestamp - DailyChallengeController.localTime);
        }
    }
    // Używana static variabla is TimeUntilNextBonus, TimeUntilNextBonusUnclamped;
    static long ActiveTimestamp
    {
        get
        {
            if (UseServerTimeStamp)
            {
                return ServerTimestamp;
            }

            if (PersistentData.HasKey(LOCAL_TIMESTAMP_KEY))
            {
                return LocalTimestamp;
            }

            // When no timestamp exists, this writes a fresh one as a side effect of reading, and
            // returns it.
            ResetTimer();

            // Re-checked because ResetTimer writes a server timestamp when synced, so a synced
            // client that had no server key now uses it.
            return UseServerTimeStamp ? ServerTimestamp : LocalTimestamp;
        }
    }

    // Sprawdza klucz istnienia liczby sekund całkowitych, które przedstawiają timestamp w formacie Unix.
    static bool UseServerTimeStamp      { get { return PersistentData.HasKey(SERVER_TIMESTAMP_KEY)           && DailyChallengeController.isSync; } }

    static bool UseServerTimeStampStarCollect { get { return PersistentData.HasKey(SERVER_TIMESTAMP_STARCOLLECT_KEY) && DailyChallengeController.isSync; } }

    // Pobiera/ustawia zawartość _cachedServerTimestamp w ramach zapisywania/ odczytu (encrypted) wartości.
    static long ServerTimestamp
    {
        get
        {
            if (_cachedServerTimestamp < 0)
            {
                // A missing key reads as long.MaxValue, which is cached like any stored value.
                _cachedServerTimestamp = PersistentData.GetLong(SERVER_TIMESTAMP_KEY, long.MaxValue, PersistentData.StartTrackMode.encrypted);
            }

            return _cachedServerTimestamp;
        }
        set
        {
            // Writes storage and cache together so later reads skip storage.
            PersistentData.SetLong(SERVER_TIMESTAMP_KEY, value, true);
            _cachedServerTimestamp = value;
        }
    }

    static long ServerTimestampStarCollect
    {
        get
        {
            if (_cachedServerTimestampStarCollect < 0)
            {
                _cachedServerTimestampStarCollect = PersistentData.GetLong(SERVER_TIMESTAMP_STARCOLLECT_KEY, long.MaxValue, PersistentData.StartTrackMode.encrypted);
            }

            return _cachedServerTimestampStarCollect;
        }
        set
        {
            PersistentData.SetLong(SERVER_TIMESTAMP_STARCOLLECT_KEY, value, true);
            _cachedServerTimestampStarCollect = value;
        }
    }

    static long LocalTimestamp
    {
        get
        {
            if (_cachedLocalTimestamp < 0)
            {
                _cachedLocalTimestamp = PersistentData.GetLong(LOCAL_TIMESTAMP_KEY, long.MaxValue, PersistentData.StartTrackMode.encrypted);
            }

            return _cachedLocalTimestamp;
        }
        set
        {
            PersistentData.SetLong(LOCAL_TIMESTAMP_KEY, value, true);
            _cachedLocalTimestamp = value;
        }
    }

    static long LocalTimestampStarCollect
    {
        get
        {
            if (_cachedLocalTimestampStarCollect < 0)
            {
                _cachedLocalTimestampStarCollect = PersistentData.GetLong(LOCAL_TIMESTAMP_STARCOLLECT_KEY, long.MaxValue, PersistentData.StartTrackMode.encrypted);
            }

            return _cachedLocalTimestampStarCollect;
        }
        set
        {
            PersistentData.SetLong(LOCAL_TIMESTAMP_STARCOLLECT_KEY, value, true);
            _cachedLocalTimestampStarCollect = value;
        }
    }


    // Perform ResetTimer functions;
    public static void ResetTimer()
    {
        int timeToNextStarBonus       = UserPreferences.TimeToNextStarBonus;
        // The overshoot is the unclamped time left, which is negative once the cooldown is past.
        // With a duration of 3600, ending 100 seconds ago gives -100 and a new wait of 3500.
        // Ending 5000 seconds ago is floored at -3600, for a wait of 0. Having 200 seconds left
        // gives 3800.
        int overshootFromNextStarBonus = Mathf.Max(TimeUntilNextBonusUnclamped, -timeToNextStarBonus);

        ResetTimer(timeToNextStarBonus + overshootFromNextStarBonus);
    }

    public static void ResetTimer(int timeUntilNextBonus)
    {
        // When synced, both clocks get an end time so the local one can stand in if sync is later
        // lost.
        if (DailyChallengeController.isSync)
        {
            ServerTimestamp = DailyChallengeController.serverTime + timeUntilNextBonus;
            LocalTimestamp  = DailyChallengeController.localTime  + timeUntilNextBonus;
        }
        else 
        {
             // Without sync the server key and cache are cleared, so UseServerTimeStamp stays
             // false until a synced reset writes the key again.
             PersistentData.DeleteKey(SERVER_TIMESTAMP_KEY);
            _cachedServerTimestamp = -1;

            LocalTimestamp = DailyChallengeController.localTime + timeUntilNextBonus;
        }
    }
}
