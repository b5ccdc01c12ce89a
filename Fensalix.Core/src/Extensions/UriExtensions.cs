/*
 * Lazily extracts name/value pairs from a URI's query string with a regular expression.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Fensalix.Core.Extensions
{
    public static class UriExtensions
    {
        /// <summary>
        /// Pairs with an empty value, like "a=", never match and are skipped. Values are returned
        /// undecoded, so "%20" stays as it is.
        /// </summary>
        private static readonly Regex QueryStringRegex = new Regex(@"[\?&](?<name>[^&=]+)=(?<value>[^&=]+)");

        public static IEnumerable<KeyValuePair<string, string>> ParseQueryString(this Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentException("uri");
            }

            MatchCollection mc = QueryStringRegex.Matches(uri.OriginalString);
            for (int i = 0; i < mc.Count; i++)
            {
                Match m = mc[i];
                yield return new KeyValuePair<string, string>(
                  m.Groups["name"].Value,
                  m.Groups["value"].Value
                  );
            }
        }
    }
}
