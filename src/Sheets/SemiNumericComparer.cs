/*
 * Orders strings so that those parsing as 32-bit integers come first, sorted by numeric value, and
 * all others follow in case-insensitive invariant-culture order. Two numeric strings compare by
 * value, so "9" sorts before "10", and a mixed pair always puts the numeric string first.
 */
using System;
using System.Collections.Generic;

namespace LanvoRo.Sheets
{
    public class SemiNumericComparer : IComparer<string>
    {
        public int Compare(string s1, string s2)
        {
            var s1IsNumber = IsNumeric(s1);
            var s2IsNumber = IsNumeric(s2);

            if (s1IsNumber && s2IsNumber)
            {
                var result1 = Convert.ToInt32(s1);
                var result2 = Convert.ToInt32(s2);
                if (result1 > result2)
                {
                    return 1;
                }
                else if (result1 < result2)
                {
                    return -1;
                }
                else
                    return 0;
            }
            else if (s1IsNumber)
            {
                return -1;
            }
            else if (s2IsNumber)
            {
                return 1;
            }
            else
            {
                return string.Compare(s1, s2, true, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Null and whitespace fail TryParse, so they count as non-numeric and sort with the text
        /// entries.
        /// </summary>
        public static bool IsNumeric(string value)
        {
            return Int32.TryParse(value, out _);
        }
    }
}
