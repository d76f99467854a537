// Stand-in for Unity's UnityEngine.Hash128: a 128-bit value written as 32 hex digits.
using System;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Hash128 also implements IComparable and has CompareTo. This stub offers only
    /// equality, parsing and printing, so code that orders hashes will not build against it.
    /// </summary>
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        uint m_u32_0;
        uint m_u32_1;
        uint m_u32_2;
        uint m_u32_3;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { m_u32_0 = u32_0; m_u32_1 = u32_1; m_u32_2 = u32_2; m_u32_3 = u32_3; }

        public bool isValid { get { return (m_u32_0 | m_u32_1 | m_u32_2 | m_u32_3) != 0; } }

        // Bytes in memory order: each word least significant byte first, as Unity prints them.
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(32);
            foreach (uint word in new[] { m_u32_0, m_u32_1, m_u32_2, m_u32_3 })
            {
                for (int i = 0; i < 4; i++) sb.Append(((word >> (8 * i)) & 0xff).ToString("x2"));
            }
            return sb.ToString();
        }

        // Reads what ToString writes; missing or bad digits count as zero.
        public static Hash128 Parse(string hashString)
        {
            uint[] words = new uint[4];
            for (int b = 0; b < 16 && hashString != null && b * 2 + 1 < hashString.Length; b++)
            {
                uint v;
                if (!uint.TryParse(hashString.Substring(b * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out v)) v = 0;
                words[b / 4] |= v << (8 * (b % 4));
            }
            return new Hash128(words[0], words[1], words[2], words[3]);
        }

        public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }
        public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }

        public bool Equals(Hash128 other) { return m_u32_0 == other.m_u32_0 && m_u32_1 == other.m_u32_1 && m_u32_2 == other.m_u32_2 && m_u32_3 == other.m_u32_3; }
        public override bool Equals(object obj) { return obj is Hash128 && Equals((Hash128)obj); }
        public override int GetHashCode() { return (int)(m_u32_0 ^ m_u32_1 ^ m_u32_2 ^ m_u32_3); }
    }
}
