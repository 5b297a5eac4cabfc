/*
 * Both names are cut into alternating digit and non-digit runs and compared run by run. The first
 * unequal pair decides, and if all shared runs match, the name with fewer runs sorts first.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace eBinderPrinterV3.Utilities
{
    /// <summary>
    /// Orders names with runs of digits compared by value, so "Team 2" comes before "Team 10".
    /// Other text is compared case-insensitively.
    /// </summary>
    public class NaturalComparer : IComparer<string>
    {
        private static readonly Regex parts = new Regex(@"\d+|\D+", RegexOptions.Compiled);

        public int Compare(string x, string y)
        {
            // Null sorts before any string, and two nulls are equal.
            if (x == null || y == null)
                return x == null ? (y == null ? 0 : -1) : 1;
            var xParts = parts.Matches(x);
            var yParts = parts.Matches(y);
            for (int i = 0; i < xParts.Count && i < yParts.Count; i++)
            {
                string a = xParts[i].Value, b = yParts[i].Value;
                int result;
                if (char.IsDigit(a[0]) && char.IsDigit(b[0]))
                {
                    // Leading zeros are dropped and the longer digit string is the larger, so
                    // numbers of any length compare without parsing or overflow. Example: "007"
                    // against "10" gives "7" against "10", and the shorter wins. "007" and "7"
                    // tie.
                    string ta = a.TrimStart('0'), tb = b.TrimStart('0');
                    result = ta.Length != tb.Length ? ta.Length.CompareTo(tb.Length) : string.CompareOrdinal(ta, tb);
                }
                else
                {
                    result = string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
                }
                if (result != 0)
                    return result;
            }
            return xParts.Count.CompareTo(yParts.Count);
        }
    }
}
