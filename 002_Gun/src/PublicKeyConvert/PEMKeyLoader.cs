using System;
using System.Security.Cryptography;
using System.IO;

namespace PublicKeyConvert
{
	/// <summary>
	/// Builds an RSA provider from a DER-encoded public key by walking the bytes by hand. A
	/// mismatch at any checked position returns null.
	/// </summary>
	public class PEMKeyLoader
	{
		public PEMKeyLoader() { }

		// -------  Start of helper methods used by CryptoServiceProviderFromPublicKeyInfo
		private static bool CompareBytearrays(byte[] a, byte[] b)
		{
			// Arrays are equal only when their lengths match and every byte is identical.
			if (a.Length != b.Length)
				return false;
			int i = 0;
			foreach (byte c in a)
			{
				if (c != b[i])
					return false;
				i++;
			}
			return true;
		}

		private static readonly byte[] SeqOID = new byte[] {0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };

		// ---------  Actual Public Key Parser

		public static RSACryptoServiceProvider CryptoServiceProviderFromPublicKeyInfo(byte[] x509key)
		{
			byte[] seq = new byte[15];
			

			// ---------  Set up stream to read the asn.1 encoded SubjectPublicKeyInfo blob  ------
			if (x509key == null || x509key.Length == 0)
			{
				return null;
			}
			int x509size = x509key.Length;

			MemoryStream mem = new MemoryStream(x509key);
			BinaryReader binr = new BinaryReader(mem);  //wrap Memory Stream with BinaryReader for easy reading
			byte bt = 0;
			ushort twobytes = 0;

			try
			{
				// BinaryReader reads little-endian, so bytes 0x30 0x81 come back as 0x8130. The
				// matching branch skips one or two length bytes, whose values are not used.
				twobytes = binr.ReadUInt16();
				if (twobytes == 0x8130) 
				binr.ReadByte();    //advance 1 byte

				else if (twobytes == 0x8230) 
				binr.ReadInt16();   //advance 2 bytes
				else 
				{
					return null;
				}

				// ReadBytes returns a shorter array at the end of the data, and that array then
				// fails the length check.
				seq = binr.ReadBytes(15);  // read the Sequence OID
				if (!CompareBytearrays(seq, SeqOID))  //make sure Sequence for OID is correct
				{
					return null;
				}

				twobytes = binr.ReadUInt16();
				if (twobytes == 0x8103) binr.ReadByte(); // data read as little endian order 
				else if (twobytes == 0x8203) 
				binr.ReadInt16();
				else 
				{
					return null;
				}

				bt = binr.ReadByte();
				if (bt != 0x00)  
				{
					return null;
				}

				twobytes = binr.ReadUInt16();
				if (twobytes == 0x8130) 
				binr.ReadByte();    //advance 1 byte
				
				else if (twobytes == 0x8230) 
				binr.ReadInt16();   //advance 2 bytes
				else 
				{
					return null;
				}

				twobytes = binr.ReadUInt16();
				byte lowbyte = 0x00;
				byte highbyte = 0x00;

				if (twobytes == 0x8102) 
				lowbyte = binr.ReadByte();  // read next bytes which is bytes in modulus
				
				else if (twobytes == 0x8202)
				{
					highbyte = binr.ReadByte();
					lowbyte = binr.ReadByte();
				}
				else 
				{
					return null;
				}

				// Example: bytes 0x82 0x01 0x01 give highbyte 0x01 and lowbyte 0x01, so modsize is
				// 257. Dropping a leading zero below makes it 256.
				byte[] modint = new byte[4] { lowbyte, highbyte, 0x00, 0x00 };   //reverse byte order since asn.1 key uses big endian order
				int modsize = BitConverter.ToInt32(modint, 0);

				int firstbyte = binr.PeekChar();

				if (firstbyte == 0x00)
				{  //if first byte (highest order) of modulus is zero, don't include it
					binr.ReadByte();    //skip this null byte
					modsize -= 1;   //reduce modulus buffer size by 1
				}
			
				byte[] modulus = binr.ReadBytes(modsize);   //read the modulus bytes

				if (binr.ReadByte() != 0x02)    //expect an Integer for the exponent data
				{
					return null;
				}

				int expbytes = (int) binr.ReadByte();        // should only need one byte for actual exponent data (for all useful values)

				byte[] exponent = binr.ReadBytes(expbytes);

				// ------- create RSACryptoServiceProvider instance and initialize with public key -----
				RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
				RSAParameters rsaKeyInfo = new RSAParameters();
				rsaKeyInfo.Modulus = modulus;
				rsaKeyInfo.Exponent = exponent;
				rsa.ImportParameters(rsaKeyInfo);

				return rsa;
			}
			finally
			{
				// Closing the reader also closes the MemoryStream, on every return path.
				binr.Close();
			}
		}

		/// <summary>
		/// Returns null for malformed Base64 and for keys the parser rejects. Any other exception
		/// passes through to the caller.
		/// </summary>
		public static RSACryptoServiceProvider CryptoServiceProviderFromPublicKeyInfo(string base64EncodedKey)
		{
			try
			{
				var key = Convert.FromBase64String(base64EncodedKey);
				return CryptoServiceProviderFromPublicKeyInfo(key);
			}
			catch (FormatException)
			{
			}

			return null;
		}



	}
}
