/*
 * Looks up an artist by name in a music catalog, takes an image id from the XML reply and builds
 * an image URL at the requested width; a second method downloads that URL as a stream.
 * GetArtistArtUrl sends its query through ExecuteAsync and turns every failure into an empty
 * string, while GetArtistArtAsync returns null on failure. Both hosts pass through Host on every
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using Fensalix.Core.Extensions;
using RestSharp;

namespace Fensalix.Zune
{
    public class ZuneService : IZuneService
    {
        public async Task<string> GetArtistArtUrl(
            string artistName,
            int width)
        {
            try
            {
                var baseUrl =
                    Host("http://catalog.zune.net") + "/v3.2/en-US/music";
                string imageUrl =
                    Host("http://image.catalog.zune.net") + "/v3.2/en-US/image/{0}?width={1}";

                var restRequest = new RestRequest { Method = Method.GET, Resource = "artist" };
                restRequest.AddParameter("q", artistName);
                var response = await ExecuteAsync(baseUrl, restRequest);

                // Any result that is not a RestResponse ends the lookup with an empty string.
                var restResponse = response as RestResponse;

                if (restResponse == null)
                {
                    return string.Empty;
                }

                string responseContent = restResponse.Content;

                // A reply that is not well-formed XML throws here, and the catch below turns it
                // into an empty string.
                XDocument xDocument = XDocument.Parse(responseContent);

                List<XElement> xElements =
                    xDocument.Descendants(
                        "{http://schemas.zune.net/catalog/music/2007/10}image").
                        ToList();

                if (xElements.Count == 0)
                {
                    return string.Empty;
                }

                // Only the first image element is used, even when the reply holds several.
                XElement imageNode = xElements.FirstOrDefault();

                if (imageNode == null)
                {
                    return string.Empty;
                }

                if (!imageNode.Value.Contains(":"))
                {
                    return string.Empty;
                }

                string partialLink = imageNode.Value;

                // For example, "a:b:c" splits into three parts and the third, "c", becomes the id;
                // with width 200 the result ends in "/image/c?width=200".
                string[] elements = partialLink.Split(new[] { ':' });

                // With fewer than three parts this yields null, which the next check turns into an
                // empty string.
                string encodedId = elements.ElementAtOrDefault(2);

                if (string.IsNullOrEmpty(encodedId))
                {
                    return string.Empty;
                }

                return string.Format(imageUrl, encodedId, width);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public async Task<Stream> GetArtistArtAsync(string artistArtUrl)
        {
            Uri uri;

            bool isParsed = Uri.
                TryCreate(artistArtUrl, UriKind.Absolute, out uri);

            // A relative or malformed URL, including the empty string from a failed lookup,
            // returns null.
            if (!isParsed)
            {
                return null;
            }

            var request = (HttpWebRequest)WebRequest.Create(uri);

            var response = await request.GetResponseAsync();

            var httpWebResponse = (HttpWebResponse)response;

            if (httpWebResponse.StatusCode != HttpStatusCode.OK)
            {
                // The response is disposed only on this path; on success the caller owns the
                // returned stream and must close it.
                httpWebResponse.Dispose();
                return null;
            }

            // Closing the stream ends the response; disposing it here would close the stream unread.
            return httpWebResponse.GetResponseStream();
        }

        public async Task<object> ExecuteAsync(
                string baseUrl,
                RestRequest restRequest)
        {
            // A new client is built for every call, for whatever base URL is passed in.
            var client = new RestClient(baseUrl);

            return await client.ExecuteTask(restRequest);
        }

        /// <summary>
        /// FENSALIX_ZUNE_URL, when set, stands in for the host the code names.
        /// </summary>
        private static string Host(string url)
        {
            return Environment.GetEnvironmentVariable("FENSALIX_ZUNE_URL") ?? url;
        }
    }
}
