/*
 * Helpers for the service's replies. They percent-encode values, parse the key=value body of a
 * sign-in reply into a TokenCollection, look keys up in it, and turn its Error entry into the
 * matching exception. Two more helpers read the xt cookie and the renewed auth token header from a
 * RestSharp response.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using RestSharp;

namespace Fensalix.Google
{
    public static class Utilities
    {
        public static string UriEncodeUnsafe(string value)
        {
            // EscapeDataString percent-encodes every character outside the unreserved set, so a
            // space becomes %20 and a slash becomes %2F.
            return Uri.EscapeDataString(value);
        }

        /// <summary>
        /// Reads the reply's key=value lines as alternating keys and values; a value keeps any =
        /// after the first.
        /// </summary>
        public static TokenCollection ParseStreamInTokenCollection(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                // Example: the body "SID=a\r\nAuth=x=y" is split at the first = of each line and
                // joined to "SID\na\nAuth\nx=y", which the collection reads as SID, a, Auth, x=y.
                // A line without = is dropped.
                var pairs = reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(line => line.Contains("="))
                    .Select(line => line.Substring(0, line.IndexOf('=')) + "\n" + line.Substring(line.IndexOf('=') + 1));
                return new TokenCollection(string.Join("\n", pairs), new[] { '\n' });
            }
        }

        /// <summary>
        /// The value of key, or null when the key is absent.
        /// </summary>
        public static string FindToken(TokenCollection tokens, string key)
        {
            // Tokens alternate name then value, so each pass consumes two of them: the name, then
            // its value.
            var enumerator = tokens.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var name = enumerator.Current;
                // A trailing name that has no value after it ends the search unmatched.
                if (!enumerator.MoveNext())
                {
                    break;
                }
                if (name == key)
                {
                    return enumerator.Current;
                }
            }
            return null;
        }

        /// <summary>
        /// The exception for the reply's Error; an unknown error gives a GDataRequestException.
        /// </summary>
        public static GDataRequestException GetAuthException(TokenCollection tokens, HttpWebResponse response)
        {
            // A reply without an Error key gives null, which matches no case and falls to the
            // default.
            var error = FindToken(tokens, "Error");
            switch (error)
            {
                case "BadAuthentication":
                    return new InvalidCredentialsException("Invalid credentials", response);
                case "AccountDeleted":
                    return new AccountDeletedException("Account deleted", response);
                case "AccountDisabled":
                    return new AccountDisabledException("Account disabled", response);
                case "NotVerified":
                    return new NotVerifiedException("Account not verified", response);
                case "ServiceUnavailable":
                    return new ServiceUnavailableException("Service unavailable", response);
                case "CaptchaRequired":
                    // CaptchaUrl is relative to the sign-in address.
                    var url = new Uri(response.ResponseUri, FindToken(tokens, "CaptchaUrl"));
                    return new CaptchaRequiredException("Captcha required", response, url.AbsoluteUri, FindToken(tokens, "CaptchaToken"));
                default:
                    return new GDataRequestException("Authentication failed: " + error, response);
            }
        }

        public static bool TryGetXtCookie(RestResponse restResponse, out string value)
        {
            var cookie = restResponse.Cookies.FirstOrDefault(c => c.Name == "xt");
            value = cookie == null ? null : cookie.Value;
            return value != null;
        }

        /// <summary>
        /// The renewed auth token the service sends in Update-Client-Auth, or null.
        /// </summary>
        public static string GetUpdateClientAuth(RestResponse restResponse)
        {
            // Header names are compared without regard to case, as HTTP treats them; a value that
            // is not a string gives null.
            var header = restResponse.Headers.FirstOrDefault(h => string.Equals(h.Name, "Update-Client-Auth", StringComparison.OrdinalIgnoreCase));
            return header == null ? null : header.Value as string;
        }
    }
}
