/*
 * Base for network messages: each subclass turns itself into bytes whose first byte is its type
 * id, and back again. The constructor stamps the sender with the local player id when a match
 * instance exists. GetPackageType reads that first byte so a receiver can pick the subclass to
 * deserialize into.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

public abstract class MultiplayerDataPackage
{
    public static readonly DateTime referenceTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);

    public byte packageTypeId;

    public int sender;

    public static long TimeStamp
    {
        get
        {
            // Milliseconds elapsed since the reference date, measured with the local clock.
            return (long)(DateTime.Now.Subtract(referenceTime)).TotalMilliseconds;            
        }
    }

	public MultiplayerDataPackage(AvailableDataPackages packageTypeId)
	{
        var mm = MultiplayerMatch.Instance;
        if (mm != null)
        {
            this.sender = mm.LocalPlayerId;
        }
        this.packageTypeId = (byte)packageTypeId;
	}

    public abstract byte[] Serialize();

    public abstract bool Deserialize(byte[] data);

    protected int SizeOf(object obj)
    {
        return Marshal.SizeOf(obj);
    }

    public static AvailableDataPackages GetPackageType(byte[] data)
    {
        if (data != null && data.Length > 0)
        {
            return (AvailableDataPackages)data.First();
        }
        else
        {
           return AvailableDataPackages.invalidPackage;
        }
    }
}
