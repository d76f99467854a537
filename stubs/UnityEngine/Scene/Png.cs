// PNG reading and writing for the Texture2D stand-in: 8-bit grey, RGB and RGBA images without interlacing.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        // RGBA rows, top row first (a texture's y runs upwards).
        internal static byte[] Encode(int width, int height, Color[] pixels)
        {
            byte[] raw = new byte[height * (width * 4 + 1)];
            int k = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                raw[k++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    raw[k++] = ToByte(c.r); raw[k++] = ToByte(c.g); raw[k++] = ToByte(c.b); raw[k++] = ToByte(c.a);
                }
            }
            var zlib = new MemoryStream();
            zlib.WriteByte(0x78); zlib.WriteByte(0x9C);
            using (var deflate = new DeflateStream(zlib, CompressionLevel.Optimal, true)) { deflate.Write(raw, 0, raw.Length); }
            WriteUInt(zlib, Adler32(raw));
            var png = new MemoryStream();
            png.Write(Signature, 0, 8);
            var header = new MemoryStream();
            WriteUInt(header, (uint)width); WriteUInt(header, (uint)height);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", zlib.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // The pixels bottom row first, or null when the data is not a PNG of the kinds above.
        internal static Color[] Decode(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data == null || data.Length < 8) { return null; }
            // JPG data fails this signature check and gives null, so LoadImage returns false,
            // whereas Unity's LoadImage also reads JPG.
            for (int i = 0; i < 8; i++) { if (data[i] != Signature[i]) { return null; } }
            int channels = 0;
            var idat = new MemoryStream();
            for (int p = 8; p + 8 <= data.Length;)
            {
                int len = (int)ReadUInt(data, p);
                string type = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                int body = p + 8;
                if (len < 0 || body + len > data.Length) { return null; }
                if (type == "IHDR")
                {
                    width = (int)ReadUInt(data, body);
                    height = (int)ReadUInt(data, body + 4);
                    byte depth = data[body + 8], colour = data[body + 9], interlace = data[body + 12];
                    channels = colour == 0 ? 1 : colour == 2 ? 3 : colour == 4 ? 2 : colour == 6 ? 4 : 0;
                    // Palette images (colour type 3) find no channel count and give null here,
                    // while Unity's LoadImage reads palette PNGs too.
                    if (depth != 8 || interlace != 0 || channels == 0) { return null; }
                }
                else if (type == "IDAT") { idat.Write(data, body, len); }
                else if (type == "IEND") { break; }
                p = body + len + 4;
            }
            if (channels == 0 || idat.Length < 2) { return null; }
            int stride = width * channels;
            byte[] raw = new byte[height * (stride + 1)];
            try
            {
                var zs = new MemoryStream(idat.ToArray(), 2, (int)idat.Length - 2);
                using (var inflate = new DeflateStream(zs, CompressionMode.Decompress))
                {
                    int read = 0, n;
                    while (read < raw.Length && (n = inflate.Read(raw, read, raw.Length - read)) > 0) { read += n; }
                    if (read < raw.Length) { return null; }
                }
            }
            catch (InvalidDataException) { return null; }
            byte[] prev = new byte[stride], cur = new byte[stride];
            var pixels = new Color[width * height];
            for (int row = 0; row < height; row++)
            {
                int filter = raw[row * (stride + 1)];
                Array.Copy(raw, row * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                    cur[i] = (byte)(cur[i] + add);
                }
                int y = height - 1 - row;
                for (int x = 0; x < width; x++)
                {
                    int o = x * channels;
                    float g = cur[o] / 255f;
                    pixels[y * width + x] = channels == 1 ? new Color(g, g, g, 1f)
                        : channels == 2 ? new Color(g, g, g, cur[o + 1] / 255f)
                        : new Color(g, cur[o + 1] / 255f, cur[o + 2] / 255f, channels == 4 ? cur[o + 3] / 255f : 1f);
                }
                byte[] t = prev; prev = cur; cur = t;
            }
            return pixels;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static byte ToByte(float v) { return (byte)Math.Round(Math.Min(1f, Math.Max(0f, v)) * 255f); }

        static uint ReadUInt(byte[] d, int p) { return (uint)(d[p] << 24 | d[p + 1] << 16 | d[p + 2] << 8 | d[p + 3]); }

        static void WriteUInt(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        static void WriteChunk(Stream s, string type, byte[] body)
        {
            byte[] head = System.Text.Encoding.ASCII.GetBytes(type);
            WriteUInt(s, (uint)body.Length);
            s.Write(head, 0, 4);
            s.Write(body, 0, body.Length);
            uint crc = Crc(Crc(0xFFFFFFFF, head), body) ^ 0xFFFFFFFF;
            WriteUInt(s, crc);
        }

        static uint Crc(uint crc, byte[] bytes)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) { c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
                    t[n] = c;
                }
                crcTable = t;
            }
            foreach (byte b in bytes) { crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8); }
            return crc;
        }

        static uint Adler32(byte[] bytes)
        {
            uint a = 1, b = 0;
            foreach (byte x in bytes) { a = (a + x) % 65521; b = (b + a) % 65521; }
            return b << 16 | a;
        }
    }
}
