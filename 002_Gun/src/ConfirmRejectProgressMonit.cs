/*
 * Conflict popup that compares local and server progress. SetAdditional stores the server device
 * name and snapshot time, sets the localized description, and then fills three labels: the
 * furthest world with progress on each side, and a date and device line.
 */
using UnityEngine;
using UnityHelpers;


public class ConfirmRejectProgressMonit : ConfirmRejectMonit
{
    [SerializeField]
    protected UILabel _MessageLocalDataCompletion;

    [SerializeField]
    protected UILabel _MessageServerDataCompletion;

    [SerializeField]
    protected UILabel _MessageServerDataDeviceDate;

    /// <summary>
    /// Kept between calls; if SetMessage2 gets an empty value they keep their previous contents, or
    /// null on the first call, and the date label is formatted with those.
    /// </summary>
    string _snapshotTime;
    string _deviceName;

    protected void SetMessage2(string deviceName, string snapshotTime)
    {
        if (!string.IsNullOrEmpty(deviceName) && !string.IsNullOrEmpty(snapshotTime))
        {
            _deviceName = deviceName;
            _snapshotTime = snapshotTime;
        }
        else
        {
            DDebug.LogError("There is not enough data on the server!");
        }

        // The description is set whether or not the device data was accepted.
        SetDefaultMessage();
    }

    protected void SetDefaultMessage()
    {
        SetMessage(Localization.Get("conflictDescription"));
    }

    protected void SetMissionProgress(int[] localMissionProgress, int[] serverMissionProgress)
    {
        if (localMissionProgress.Length < localMissionProgress.Length || serverMissionProgress.Length < serverMissionProgress.Length)
            DDebug.LogError("Progress popup has not enough data to fill worlds completion");

        bool localProgresssented = false;
        bool serverProgresssented = false;

        // Scanning from the last index down picks the furthest world with any progress: local
        // {100, 40, 0, 0} stops at index 1 and shows the metro name with "40%".
        for (int i = localMissionProgress.Length -1; i >= 0; i--)
        {
            if (localMissionProgress[i] > 0)
            {
                switch (i)
                {
                    case 0:
                        //Harbour
                        _MessageLocalDataCompletion.text = string.Format("{0} : {1}%", Localization.Get("mapharbor"), localMissionProgress[0]);
                        localProgresssented = true;
                        break;
                    case 1:
                        //Metro
                        _MessageLocalDataCompletion.text = string.Format("{0} : {1}%", Localization.Get("mapmetro"), localMissionProgress[1]);
                        localProgresssented = true;
                        break;
                    case 2:
                        //Desert
                        _MessageLocalDataCompletion.text = string.Format("{0} : {1}%", Localization.Get("mapdesert"), localMissionProgress[2]);
                        localProgresssented = true;
                        break;
                    case 3:
                        //Siberia
                        _MessageLocalDataCompletion.text = string.Format("{0} : {1}%", Localization.Get("mapsiberia"), localMissionProgress[3]);
                        localProgresssented = true;
                        break;
                }
                // The loop ends at the first positive entry even if its index is outside 0-3; then
                // no case matched, the flag stays false, and the fallback below is shown.
                break;
            }
        }

        for (int i = serverMissionProgress.Length - 1; i >= 0; i--)
        {
            if (serverMissionProgress[i] > 0)
            {
                switch (i)
                {
                    case 0:
                        //Harbour
                        _MessageServerDataCompletion.text = string.Format("{0} : {1}%", Localization.Get("mapharbor"), serverMissionProgress[0]);
                        serverProgresssented = true;
                        break;
                    case 1:
                        //Metro
                        _MessageServerDataCompletion.text = string.Format("{0} : {1}%", Localization.Get("mapmetro"), serverMissionProgress[1]);
                        serverProgresssented = true;
                        break;
                    case 2:
                        //Desert
                        _MessageServerDataCompletion.text = string.Format("{0} : {1}%", Localization.Get("mapdesert"), serverMissionProgress[2]);
                        serverProgresssented = true;
                        break;
                    case 3:
                        //Siberia
                        _MessageServerDataCompletion.text = string.Format("{0} : {1}%", Localization.Get("mapsiberia"), serverMissionProgress[3]);
                        serverProgresssented = true;
                        break;
                }
                break;
            }
        }

        // When no world has progress, or no case matched, the label shows the harbor name at 0%.
        if (!localProgresssented)
            _MessageLocalDataCompletion.text = string.Format("{0} : {1}%", Localization.Get("mapharbor"), 0);

        if (!serverProgresssented)
            _MessageServerDataCompletion.text = string.Format("{0} : {1}%", Localization.Get("mapharbor"), 0);

        // The localized format receives the snapshot time as {0} and the device name as {1}.
        _MessageServerDataDeviceDate.text = string.Format(Localization.Get("dateDeviceConflictMessage"), _snapshotTime, _deviceName);
    }

    /// <summary>
    /// SetMessage2 must run first because SetMissionProgress formats the date label from the values
    /// it stores.
    /// </summary>
    public void SetAdditional(string deviceName, string snapshotTime, int[] localWorldProgress, int[] serverWorldProgress)
    {
        SetMessage2(deviceName, snapshotTime);
        SetMissionProgress(localWorldProgress, serverWorldProgress);
    }
}
