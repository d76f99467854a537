/*
 * Concrete network messages, each writing a header of one type-id byte and a four-byte sender id,
 * then its own fields, in BitConverter's machine byte order. Deserialize walks the same layout
 * with a running offset, so fields must be read in exactly the order Serialize writes them. Every
 * Deserialize catches any exception, so empty, null or short input gives false rather than a
 * throw. SimplePackage carries only the header and serves messages whose type alone is the signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class SimplePackage : MultiplayerDataPackage
{
    /// <summary>
    /// Expected type, compared against the received first byte in Deserialize; a subclass passes
    /// its own id here.
    /// </summary>
    private AvailableDataPackages id;

    public SimplePackage(AvailableDataPackages id) : base(id)
    {
        this.id = id;
    }

    public override byte[] Serialize()
    {
        // The argument is only the list's starting capacity; the list grows as bytes are added,
        // ending at 5 bytes (1 type + 4 sender).
        var data = new List<byte>(this.SizeOf(this.packageTypeId));

        data.Add(this.packageTypeId);

        data.AddRange(BitConverter.GetBytes(sender));

        return data.ToArray();
    }

    public override bool Deserialize(byte[] data)
    {
        try
        {
            int offset = 0;

            this.packageTypeId = data.First();
            // SizeOf boxes the value and asks Marshal.SizeOf, giving 1 for a byte, 4 for an int or
            // float and 8 for a long, so the offset advances by each field's byte width.
            offset += SizeOf(this.packageTypeId);

            this.sender = BitConverter.ToInt32(data, offset);
            offset += SizeOf(this.sender);

            // The sender is read before this check, so on a type mismatch the object already holds
            // the incoming sender id.
            if (this.packageTypeId != (byte)id)
            {
                return false;
            }

            return true;
        }
        catch (Exception)
        {
            // A data array shorter than 5 bytes makes ToInt32 throw, which ends here with false.
            return false;
        }
    }
}

/// <summary>
/// Header-only signal; its whole payload is the type id and sender.
/// </summary>
public sealed class ReadyToPlayPackage : SimplePackage
{
    private const AvailableDataPackages ID = AvailableDataPackages.readyToPlayPackage;

    public ReadyToPlayPackage() : base(ID)
    {
    }
}

public sealed class LevelLoadedPackage : SimplePackage
{
    private const AvailableDataPackages ID = AvailableDataPackages.levelLoadedPackage;

    public LevelLoadedPackage() : base(ID)
    {
    }
}

public sealed class PingPackage : MultiplayerDataPackage
{
    private const AvailableDataPackages ID = AvailableDataPackages.pingPackage;

    /// <summary>
    /// Send time in milliseconds from MultiplayerDataPackage.TimeStamp; the ping code matches
    /// received copies against the values it sent.
    /// </summary>
    public long timeStamp;

    public PingPackage() : base(ID) { }

    public override byte[] Serialize()
    {
        // Layout is 13 bytes: type at offset 0, sender at 1 to 4, timeStamp at 5 to 12.
        var data = new List<byte>(this.SizeOf(this.packageTypeId) + this.SizeOf(timeStamp));

        data.Add(this.packageTypeId);

        data.AddRange(BitConverter.GetBytes(sender));
        data.AddRange(BitConverter.GetBytes(timeStamp));

        return data.ToArray();
    }

    public override bool Deserialize(byte[] data)
    {
        try
        {
            int offset = 0;

            this.packageTypeId = data.First();
            offset += SizeOf(this.packageTypeId);

            // Here the type is checked before any other field is touched, so a mismatch leaves
            // sender and timeStamp unchanged.
            if (this.packageTypeId != (byte)ID)
            {
                return false;
            }

            this.sender = BitConverter.ToInt32(data, offset);
            offset += SizeOf(this.sender);

            this.timeStamp = BitConverter.ToInt64(data, offset);
            offset += SizeOf(this.timeStamp);
          
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}

public sealed class StartMatchPackage : MultiplayerDataPackage
{
    private const AvailableDataPackages ID = AvailableDataPackages.startMatchPackage;

    public float delay;

    public StartMatchPackage() : base(ID) { }

    public override byte[] Serialize()
    {
        // Total 9 bytes: the float delay follows the sender at offset 5.
        var data = new List<byte>(this.SizeOf(this.packageTypeId) + this.SizeOf(delay));

        data.Add(this.packageTypeId);

        data.AddRange(BitConverter.GetBytes(sender));
        data.AddRange(BitConverter.GetBytes(delay));

        return data.ToArray();
    }

    public override bool Deserialize(byte[] data)
    {        
        try
        {
            int offset = 0;

            this.packageTypeId = data.First();
            offset += SizeOf(this.packageTypeId);

            if (this.packageTypeId != (byte)ID)
            {
                return false;
            }

            this.sender = BitConverter.ToInt32(data, offset);
            offset += SizeOf(this.sender);

            this.delay = BitConverter.ToSingle(data, offset);
            offset += SizeOf(this.delay);

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}

public sealed class SyncGameTimerPackage : MultiplayerDataPackage
{
    private const AvailableDataPackages ID = AvailableDataPackages.syncGameTimePackage;

    public float ping;

    public float hostGameTime;

    public SyncGameTimerPackage() : base(ID) { }

    public override byte[] Serialize()
    {
        // Writes 13 bytes: type, sender, ping at offset 5 and hostGameTime at offset 9; the two
        // floats must be read back in this order.
        var data = new List<byte>(this.SizeOf(this.packageTypeId));

        data.Add(this.packageTypeId);

        data.AddRange(BitConverter.GetBytes(sender));
        data.AddRange(BitConverter.GetBytes(ping));

        data.AddRange(BitConverter.GetBytes(hostGameTime));

        return data.ToArray();
    }

    public override bool Deserialize(byte[] data)
    {
        try
        {
            int offset = 0;

            this.packageTypeId = data.First();
            offset += SizeOf(this.packageTypeId);

            this.sender = BitConverter.ToInt32(data, offset);
            offset += SizeOf(this.sender);

            this.ping = BitConverter.ToSingle(data, offset);
            offset += SizeOf(this.ping);

            this.hostGameTime = BitConverter.ToSingle(data, offset);
            offset += SizeOf(this.hostGameTime);

            // All fields are filled before this check, so a long enough package of another type
            // still overwrites them before false is returned.
            if (this.packageTypeId != (byte)ID)
            {
                return false;
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}

public sealed class PlayerShootPackage : MultiplayerDataPackage
{
    private const AvailableDataPackages ID = AvailableDataPackages.playerShootPackage;

    public UnityEngine.Vector3 bulletOrigin;

    public UnityEngine.Vector3 bulletDirection;

    public PlayerShootPackage() : base(ID) { }

    public override byte[] Serialize()
    {
        // Sized for the type byte plus six floats; with the sender the written array is 1 + 4 + 6
        // × 4 = 29 bytes.
        var data = new List<byte>(this.SizeOf(this.packageTypeId) 
            + this.SizeOf(this.bulletOrigin.x) + this.SizeOf(this.bulletOrigin.y) + this.SizeOf(this.bulletOrigin.z)
            + this.SizeOf(this.bulletDirection.x) + this.SizeOf(this.bulletDirection.y) + this.SizeOf(this.bulletDirection.z));

        data.Add(this.packageTypeId);

        data.AddRange(BitConverter.GetBytes(sender));
        // Origin components go x, y, z, then direction x, y, z; Deserialize reads them back in
        // that order.
        data.AddRange(BitConverter.GetBytes(bulletOrigin.x));
        data.AddRange(BitConverter.GetBytes(bulletOrigin.y));
        data.AddRange(BitConverter.GetBytes(bulletOrigin.z));

        data.AddRange(BitConverter.GetBytes(bulletDirection.x));
        data.AddRange(BitConverter.GetBytes(bulletDirection.y));
        data.AddRange(BitConverter.GetBytes(bulletDirection.z));

        return data.ToArray();
    }

    public override bool Deserialize(byte[] data)
    {
        try
        {
            int offset = 0;

            this.packageTypeId = data.First();
            offset += SizeOf(this.packageTypeId);

            if (this.packageTypeId != (byte)ID)
            {
                return false;
            }

            this.sender = BitConverter.ToInt32(data, offset);
            offset += SizeOf(this.sender);

            // bulletOrigin is a struct field, so setting its components writes straight into this
            // package.
            this.bulletOrigin.x = BitConverter.ToSingle(data, offset);
            offset += SizeOf(this.bulletOrigin.x);

            this.bulletOrigin.y = BitConverter.ToSingle(data, offset);
            offset += SizeOf(this.bulletOrigin.y);

            this.bulletOrigin.z = BitConverter.ToSingle(data, offset);
            offset += SizeOf(this.bulletOrigin.z);

            this.bulletDirection.x = BitConverter.ToSingle(data, offset);
            offset += SizeOf(this.bulletDirection.x);

            this.bulletDirection.y = BitConverter.ToSingle(data, offset);
            offset += SizeOf(this.bulletDirection.y);

            this.bulletDirection.z = BitConverter.ToSingle(data, offset);
            offset += SizeOf(this.bulletDirection.z);

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}

public sealed class HelloPackage : MultiplayerDataPackage
{
    private const AvailableDataPackages ID = AvailableDataPackages.helloPackage;

    /// <summary>
    /// Holds the name carried in the message; Deserialize writes into this same instance.
    /// </summary>
    public MultiplayerMatch.OpponentData opponent = new MultiplayerMatch.OpponentData();

    public HelloPackage() : base(ID) { }

    public override byte[] Serialize()
    {
        var data = new List<byte>();

        // name must be set first: a null string makes GetBytes throw, and Serialize has no catch.
        var profileNameBytes = Encoding.UTF8.GetBytes(opponent.name);
        // The prefix counts bytes, not characters: a name "abé" encodes to 4 bytes, so the package
        // is 1 + 4 + 4 + 4 = 13 bytes.
        int profileNameBytesLength = profileNameBytes.Length;

        data.Add(this.packageTypeId);

        data.AddRange(BitConverter.GetBytes(sender));

        data.AddRange(BitConverter.GetBytes(profileNameBytesLength));
        data.AddRange(profileNameBytes);

        return data.ToArray();
    }

    public override bool Deserialize(byte[] data)
    {
        try
        {
            int offset = 0;

            this.packageTypeId = data.First();
            offset += SizeOf(this.packageTypeId);

            if (this.packageTypeId != (byte)ID)
            {
                return false;
            }

            this.sender = BitConverter.ToInt32(data, offset);
            offset += SizeOf(this.sender);

            // The length prefix comes from the data; a negative value or one that runs past the
            // array end makes GetString throw, which returns false.
            int profileNameBytesLength = BitConverter.ToInt32(data, offset);
            offset += SizeOf(profileNameBytesLength);

            this.opponent.name = Encoding.UTF8.GetString(data, offset, profileNameBytesLength);
            offset += profileNameBytesLength;

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
