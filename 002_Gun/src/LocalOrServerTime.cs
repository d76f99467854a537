using Galnovia;

/// <summary>
/// A saved moment measured on two clocks: the device's and the server's. The server stamp wins
/// whenever the server time is known, so changing the device clock can't shorten a wait.
/// </summary>
public class LocalOrServerTime
{
    private readonly string _localKey;

    private readonly string _serverKey;

    public LocalOrServerTime(string localKey, string serverKey)
    {
        _localKey = localKey;
        _serverKey = serverKey;
    }

    /// <summary>
    /// Seconds since the saved moment; with nothing saved, seconds since 1970, so any wait is over.
    /// </summary>
    public long WaitTime
    {
        get
        {
            if (DailyChallengeController.isSync && PersistentData.HasKey(_serverKey))
            {
                return DailyChallengeController.serverTime - PersistentData.GetLong(_serverKey, 0, PersistentData.StartTrackMode.encrypted);
            }
            return DailyChallengeController.localTime - PersistentData.GetLong(_localKey, 0, PersistentData.StartTrackMode.encrypted);
        }
    }

    /// <summary>
    /// Saves now; the server stamp only when the server time is known.
    /// </summary>
    public void SaveTimeStamp()
    {
        PersistentData.SetLong(_localKey, DailyChallengeController.localTime, true);
        if (DailyChallengeController.isSync)
        {
            PersistentData.SetLong(_serverKey, DailyChallengeController.serverTime, true);
        }
        else
        {
            PersistentData.DeleteKey(_serverKey);
        }
        PersistentData.Save();
    }

    public void ResetTimeStamps()
    {
        PersistentData.DeleteKey(_localKey);
        PersistentData.DeleteKey(_serverKey);
        PersistentData.Save();
    }
}
