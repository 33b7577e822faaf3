/*
 * String helpers for report text that capitalize the first character or take up to a given count
 * of characters from either end.
 */
using System;

namespace ELDANOR.Data.Controllers.Reports
{
    public static class ExtensionMethods
    {
        public static string CapitalizeFirst(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;
            return input.Substring(0, 1).ToUpper() + input.Substring(1, input.Length - 1);
        }

        public static string Left(this string str, int length)
        {
            // Math.Min caps the count, so "abc".Left(5) returns "abc" instead of throwing.
            return str.Substring(0, Math.Min(length, str.Length));
        }

        public static string Right(this string str, int length)
        {
            // For "abcde".Right(2), the start is 5 - 2 = 3, which gives "de".
            return str.Substring(str.Length - Math.Min(length, str.Length));
        }
    }
}
