/*
 * Holds a profile snapshot: a timestamp, a device name and four world progress values.
 * ToDictionary flattens it into a string-keyed dictionary, the shape Firebase Realtime Database
 * writes take.
 */
using System.Collections.Generic;
using Firebase.Database;

public class MetadataProfile
{

    public long timestamp;
    public string deviceName;
    public int worldProgress1;
    public int worldProgress2;
    public int worldProgress3;
    public int worldProgress4;


    public MetadataProfile(long timestamp, string deviceName,
        int worldProgress1, int worldProgress2, int worldProgress3, int worldProgress4)
    {
        this.timestamp = timestamp;
        this.deviceName = deviceName;
        this.worldProgress1 = worldProgress1;
        this.worldProgress2 = worldProgress2;
        this.worldProgress3 = worldProgress3;
        this.worldProgress4 = worldProgress4;
    }

    public long GetTimestamp()
    {
        return this.timestamp;
    }


    public Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> result = new Dictionary<string, object>();

        result["timestamp"] = this.timestamp;
        // The key is lowercase "devicename", unlike the field name, so anything reading the stored
        // data must use this exact spelling.
        result["devicename"] = this.deviceName;
        result["worldProgress1"] = this.worldProgress1;
        result["worldProgress2"] = this.worldProgress2;
        result["worldProgress3"] = this.worldProgress3;
        result["worldProgress4"] = this.worldProgress4;

        return result;
    }
}
