/*
 * Natural-order comparer for GameObject names. Both names are walked in step, and single
 * characters are compared by code. When both sides reach a digit, each whole run of digits is read
 * and compared as a number. Numbers are compared as digit strings, so runs of any length work.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Orders GameObjects by name, with runs of digits compared as numbers ("Level2" before "Level10").
/// </summary>
public class GameObjectComparer : IComparer<GameObject>
{
    public int Compare(GameObject a, GameObject b)
    {
        string x = a.name;
        string y = b.name;
        int i = 0;
        int j = 0;
        while (i < x.Length && j < y.Length)
        {
            if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
            {
                int startX = i;
                int startY = j;
                while (i < x.Length && char.IsDigit(x[i])) i++;
                while (j < y.Length && char.IsDigit(y[j])) j++;
                // Leading zeros are dropped, so 007 and 7 compare equal. A run of only zeros
                // becomes empty, the smallest number.
                string numberX = x.Substring(startX, i - startX).TrimStart('0');
                string numberY = y.Substring(startY, j - startY).TrimStart('0');
                // Without leading zeros the longer number is the larger one.
                int result = numberX.Length != numberY.Length ? numberX.Length.CompareTo(numberY.Length) : string.CompareOrdinal(numberX, numberY);
                // Equal numbers move on to the next characters. For example, Level02b against
                // Level2a goes on to compare b with a.
                if (result != 0)
                {
                    return result;
                }
            }
            else
            {
                if (x[i] != y[j])
                {
                    // Characters compare by code, so case matters and uppercase letters sort
                    // before lowercase.
                    return x[i].CompareTo(y[j]);
                }
                i++;
                j++;
            }
        }
        // When one name runs out, the one with characters left is larger. For example, Level
        // against Level2 gives a negative result.
        return (x.Length - i).CompareTo(y.Length - j);
    }
}
