/*
 * Natural-order string comparison in which runs of digits compare by numeric value, so "a2" sorts
 * before "a10". NumericComparer and RegionInfoNumericComparer expose it as IComparer for strings
 * and for RegionInfo IDs. Compare walks both strings in step and hands each pair of digit runs to
 * CompareNum. CompareNum uses ScanNumEnd to find each run's end and where its leading zeros stop,
 * then moves both positions to the runs' last digits.
 */
using System;

public class NumericComparer : System.Collections.Generic.IComparer<string>
{
    public int Compare(string x, string y)
    {
        return StringLogicalComparer.Compare(x, y);
    }
}
public class RegionInfoNumericComparer : System.Collections.Generic.IComparer<RegionInfo>
{
    public int Compare(RegionInfo x, RegionInfo y)
    {
        return StringLogicalComparer.Compare(x.ID, y.ID);
    }
}

public class StringLogicalComparer
{
    public static int Compare(string s1, string s2)
    {
        bool s1Empty = string.IsNullOrEmpty(s1);
        bool s2Empty = string.IsNullOrEmpty(s2);
        if (s1Empty && s2Empty)
            return 0;
        if (s1Empty)
            return -1;
        if (s2Empty)
            return 1;

        // A string starting with a letter or digit sorts after one starting with anything else, so
        // "_b" comes before "a".
        bool s1Digit = char.IsLetterOrDigit(s1, 0);
        bool s2Digit = char.IsLetterOrDigit(s2, 0);
        if (s1Digit && !s2Digit)
            return 1;
        if (!s1Digit && s2Digit)
            return -1;


        int s1Pos = 0;
        int s2Pos = 0;

        while (true)
        {
            int result;

            bool s1num = char.IsDigit(s1, s1Pos);
            bool s2num = char.IsDigit(s2, s2Pos);

            // Two letters, or two characters that are neither letters nor digits, compare by
            // character code; otherwise the non-letter sorts first, so "a-" precedes "ab".
            if (!s1num && !s2num)
            {
                bool letter1 = char.IsLetter(s1, s1Pos);
                bool letter2 = char.IsLetter(s2, s2Pos);
                if (letter1 && letter2 || !letter1 && !letter2)
                {
                    result = s1[s1Pos].CompareTo(s2[s2Pos]);
                    if (result != 0)
                        return result;
                }
                else
                {
                    if (!letter1 && letter2) return -1;
                    if (letter1 && !letter2) return 1;
                }
            }
            else if (s1num && s2num)
            {
                result = CompareNum(s1, ref s1Pos, s2, ref s2Pos);
                if (result != 0)
                    return result;
            }
            else if (s1num)
            {
                // A digit against a non-digit sorts the digit side first, so "a1" precedes "ab".
                return -1;
            }
            else if (s2num)
            {
                return 1;
            }


            // Both positions step forward together, past a number's last digit after CompareNum.
            // When one string runs out first it sorts first, so "ab" precedes "abc".
            s1Pos++;
            s2Pos++;
            if (s1Pos >= s1.Length && s2Pos >= s2.Length)
            {
                return 0;
            }
            if (s1Pos >= s1.Length)
            {
                return -1;
            }
            if (s2Pos >= s2.Length)
            {
                return 1;
            }
        }
    }

    /// <summary>
    /// Compares digit runs without parsing them, so long runs cannot overflow. For "12" against
    /// "9", significant lengths of 2 and 1 decide at once. For "007" against "7", both significant
    /// parts are "7", and the longer run with more zeros returns -1, so "007" precedes "7".
    /// </summary>
    private static int CompareNum(string s1, ref int i1, string s2, ref int i2)
    {
        int nzStart1 = i1;
        int nzStart2 = i2;

        int end1 = i1;
        int end2 = i2;

        ScanNumEnd(s1, i1, ref end1, ref nzStart1);
        ScanNumEnd(s2, i2, ref end2, ref nzStart2);

        int start1 = i1;
        int start2 = i2;

        i1 = end1 - 1;
        i2 = end2 - 1;
        int nzLength1 = end1 - nzStart1;
        int nzLength2 = end2 - nzStart2;

        if (nzLength1 < nzLength2)
            return -1;
        if (nzLength1 > nzLength2)
            return 1;

        int result;
        for (int a = nzStart1, b = nzStart2; a <= i1; ++a, ++b)
        {
            result = s1[a].CompareTo(s2[b]);
            if (result != 0)
                return result;
        }

        int length1 = end1 - start1;
        int length2 = end2 - start2;
        if (length1 == length2)
            return 0;
        if (length1 > length2)
            return -1;
        return 1;
    }

    /// <summary>
    /// end stops at the first non-digit or at the end of the string. nzStart advances only over
    /// leading '0' characters, so an all-zero run has no significant digits.
    /// </summary>
    private static void ScanNumEnd(string s, int start, ref int end, ref int nzStart)
    {
        nzStart = start;
        end = start;
        bool countZeros = true;
        while (char.IsDigit(s, end))
        {
            if (countZeros && s[end].Equals('0'))
                nzStart++;
            else
                countZeros = false;
            end++;
            if (end >= s.Length)
                break;
        }
    }
}
