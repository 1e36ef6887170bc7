/*
 * Builds a string of cryptographically random decimal digits whose first digit is never 0 and
 * whose last is never 0.
 */
using System;
using System.Security.Cryptography;

namespace bridaNia.Helpers
{
    public static class Utils
    {
        public static string RandomDigits(int length)
        {
            string s = string.Empty;
            for (int i = 0; i < length; i++)
                s = String.Concat(s, RandomNumberGenerator.GetInt32(10).ToString());
            // length must be at least 1. For example, "0370" becomes "9370" and then "9371", and
            // "0" becomes "9".
            if (s[0] == '0')
            {
                s = "9" + s.Substring(1, length - 1);
            }
            if (s[length - 1] == '0')
            {
                s = s.Substring(0, length - 1) + "1";
            }
            return s;
        }


    }
}
