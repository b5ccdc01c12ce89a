using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Fensalix.Google
{
    /// <summary>
    /// Splits a string on the given delimiters and exposes the pieces by index. A null source
    /// leaves no elements, so enumeration yields nothing.
    /// </summary>
    public class TokenCollection : IEnumerable
    {
        private readonly string[] _elements;

        public TokenCollection(string source, char[] delimiters)
        {
            if (source != null)
            {
                _elements = source.Split(delimiters);
            }
        }

        /// <summary>
        /// Needs a non-null source whose pieces alternate key and value. An odd count reads past
        /// the end on the last key, and a repeated key makes Add throw.
        /// </summary>
        public Dictionary<string, string> CreateDictionary()
        {
            var dict = new Dictionary<string, string>();
            for (var i = 0; i < _elements.Length; i += 2)
            {
                var key = _elements[i];
                var val = _elements[i + 1];
                dict.Add(key, val);
            }

            return dict;
        }

        public TokenEnumerator GetEnumerator()
        {
            return new TokenEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new TokenEnumerator(this);
        }
        public class TokenEnumerator : IEnumerator
        {
            private readonly TokenCollection _tokens;
            private int _position = -1;

            public TokenEnumerator(TokenCollection tokens)
            {
                _tokens = tokens;
            }

            /// <summary>
            /// Stops at once when there are no elements, so a null source enumerates as empty.
            /// </summary>
            public bool MoveNext()
            {
                if (_tokens._elements != null && _position < _tokens._elements.Length - 1)
                {
                    _position++;
                    return true;
                }
                return false;
            }

            public void Reset()
            {
                _position = -1;
            }

            public string Current
            {
                get
                {
                    // Must follow a successful MoveNext; at position -1 the index is out of range.
                    if (_tokens._elements == null) return null;
                    return _tokens._elements[_position];
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    if (_tokens._elements == null) return null;
                    return _tokens._elements[_position];
                }
            }
        }
    }

    public class ClientLoginResult
    {
        public string AuthToken { get; set; }

        public string Sid { get; set; }
    }

    public static class ClientLogin
    {
        /// <summary>
        /// Posts form-encoded credentials to clientLoginHandler and reads Auth and SID from the
        /// text reply. If the response is not an HttpWebResponse, the result comes back with both
        /// fields null.
        /// </summary>
        public static async Task<ClientLoginResult> GetAuthTokenAsync(GDataCredentials gDataCredentials,
                                                                      string serviceName,
                                                                      string applicationName,
                                                                      Uri clientLoginHandler)
        {
            if (gDataCredentials == null)
            {
                // Thrown before any request is built, so nothing goes over the network.
                throw new ArgumentNullException("nc", "No credentials supplied");
            }

            WebResponse response = null;
            HttpWebResponse httpResponse = null;
            var result = new ClientLoginResult();

            try
            {
                // Create the authentication request
                var request = WebRequest.Create(clientLoginHandler) as HttpWebRequest;
                request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "POST";

                // create the request body
                var accountType = "accountType=";
                // A null or empty AccountType falls back to HOSTED_OR_GOOGLE.
                if (!string.IsNullOrEmpty(gDataCredentials.AccountType))
                {
                    accountType += gDataCredentials.AccountType;
                }
                else
                {
                    accountType += "HOSTED_OR_GOOGLE";
                }

                // A null username or password is sent as an empty value rather than rejected here.
                var authUserName = gDataCredentials.Username ?? "";
                var authPassword = gDataCredentials.GetPassword() ?? "";
                // Each value is escaped so that an & or = inside a password cannot split or add
                // form fields.
                var requestString = "Email=" + Utilities.UriEncodeUnsafe(authUserName) + "&";
                requestString += ("Passwd=" + Utilities.UriEncodeUnsafe(authPassword) + "&");
                requestString += ("source=" + Utilities.UriEncodeUnsafe(applicationName) + "&");
                requestString += ("service=" + Utilities.UriEncodeUnsafe(serviceName) + "&");

                // Captcha fields are sent only when present, as the answer and token from an
                // earlier challenge.
                if (gDataCredentials.CaptchaAnswer != null)
                {
                    requestString += "logincaptcha=" + Utilities.UriEncodeUnsafe(gDataCredentials.CaptchaAnswer) + "&";
                }
                if (gDataCredentials.CaptchaToken != null)
                {
                    requestString += "logintoken=" + Utilities.UriEncodeUnsafe(gDataCredentials.CaptchaToken) + "&";
                }

                // Every earlier field ends with &, so accountType goes last to leave no trailing
                // separator.
                requestString += accountType;

                // write the request
                using (var requestStream = await request.GetRequestStreamAsync())
                {
                    var requestEncoding = new UTF8Encoding();
                    var bytes = requestEncoding.GetBytes(requestString);
                    await requestStream.WriteAsync(bytes, 0, bytes.Length);
                }

                // Get response, may throw WebException with server response in exception.Response in case off error
                response = await request.GetResponseAsync();
                httpResponse = response as HttpWebResponse;
            }
            catch (WebException webEx)
            {
                // If we have an HTTP webEx, then we may also have useful information
                // that describes the problem.
                httpResponse = webEx.Response as HttpWebResponse;
                // Error statuses that carry a body fall through to the parsing below, so the
                // service's error text can become a specific exception.
                if (httpResponse == null)
                {
                    // But, if we do not then we simply rethrow the original webEx.
                    throw;
                }
            }

            // Closed on every path, error replies included, so their connections are released.
            using (httpResponse)
            if (httpResponse != null)
            {
                if (httpResponse.ContentType.StartsWith("text") == false)
                {
                    // Google ClientLogin service always returns a text response. If it's not a text response that means
                    // we did not communicate with ClientLogin service at all and there is no need to try and parse it.
                    throw new GDataRequestException("Execution of authentication request returned unexpected content type: " + httpResponse.ContentType, httpResponse);
                }

                // Response received parse to retrieve the SID and Auth tokens.
                var responseTokens = Utilities.ParseStreamInTokenCollection(httpResponse.GetResponseStream());
                // FindToken is expected to return null for a missing key; a null AuthToken counts
                // as a failed login.
                result.AuthToken = Utilities.FindToken(responseTokens, "Auth");
                result.Sid = Utilities.FindToken(responseTokens, "SID");

                // Auth Token is the most essential for out purpose, check if we have got it.
                if (result.AuthToken == null)
                {
                    // Nope, pass the response through a collection of parsers. Parser will throw
                    // exceptions describing the error as best as they can.
                    throw Utilities.GetAuthException(responseTokens, httpResponse);
                }

                // The status is checked only after the token, so a non-200 reply still throws even
                // when it carries an Auth token.
                int statusCode = (int)httpResponse.StatusCode;

                if (statusCode != (int)HttpStatusCode.OK)
                {
                    // Got the token but still something is wrong with the HTTP response code, throw and exception perhaps the server is in beta service
                    // mode.
                    throw new GDataRequestException("Execution of authentication request returned unexpected result: " + statusCode, httpResponse);
                }
            }

            // Set only when GetResponseAsync returned; on the WebException path it stays null.
            if (response != null)
            {
                // Disconnect from the ClientLogin service, otherwise connection will stay in TIME_WAIT status for a few minutes.
                response.Close();
            }
            return result;
        }
    }
}
