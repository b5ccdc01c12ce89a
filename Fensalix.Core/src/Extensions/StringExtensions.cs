/*
 * Builds a one-letter grouping key from a name and truncates strings, passing null through.
 */
using System;

namespace Fensalix.Core.Extensions
{
    public static class StringExtensions
    {
        public static string NameKey(this string name)
        {
            var c = Char.ToLower(name[0]);
            
            // Anything outside a–z after lowercasing, such as '7' or 'é', maps to '#'.
            if (c < 'a' || c > 'z')
            {
                c = '#';
            }

            return c.ToString();
        }

        public static string Truncate(this string str, int maxLength)
        {
            return (str == null) ? null : str.Substring(0, Math.Min(maxLength, str.Length));
        }
    }
}
