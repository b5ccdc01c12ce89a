#region Using Directives

using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

using RestSharp;

using ServiceStack.Text;

using Fensalix.Core.Extensions;
using Fensalix.Google.Dtos;

#endregion
namespace Fensalix.Google
{
	public class GoogleService : IGoogleService
	{
		#region Properties (2)

		// ------------------------------------------------------------------

		public CookieContainer CookieContainer { get; set; }

		public string XtCookie { get; set; }

		#endregion Properties

		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="GoogleService" /> class.
		/// </summary>
		public GoogleService()
		{

		}
		// ------------------------------------------------------------------
		#endregion Constructors

		#region Methods (11)

		// ------------------------------------------------------------------
		/// <summary>
		/// Gets the authentication token async.
		/// </summary>
		/// <param name="email">The email.</param>
		/// <param name="password">The password.</param>
		/// <param name="captchaAnswer">The captcha answer.</param>
		/// <param name="captchaToken">The captcha token.</param>
		/// <returns></returns>
		public async Task<ClientLoginResult> GetAuthTokenAsync(
			string email,
			string password,
			string captchaAnswer = null,
			string captchaToken = null)
		{
			var credentials = new GDataCredentials(email, password);
			var authUri = new Uri(Host("https://www.google.com") + "/accounts/ClientLogin");

			// Captcha fields are set only when non-empty, so a plain sign-in sends neither field.
			if (!string.IsNullOrEmpty(captchaAnswer))
			{
				credentials.CaptchaAnswer = captchaAnswer;
			}

			if (!string.IsNullOrEmpty(captchaToken))
			{
				credentials.CaptchaToken = captchaToken;
			}

			// The returned result is passed back as is; captcha challenges and failures are not
			// handled here.
			return await ClientLogin.GetAuthTokenAsync(credentials, "sj", "fensalix", authUri);
		}
		// ------------------------------------------------------------------
		/// <summary>
		/// Sets the cookies async.
		/// </summary>
		/// <param name="authToken">The auth token.</param>
		/// <param name="sid">The sid.</param>
		/// <returns></returns>
		/// <exception cref="System.NullReferenceException">
		/// SetCookies() - restResponse
		/// or
		/// SetCookies() - restResponseCookie
		/// </exception>
		private async Task SetCookies(
			string authToken,
			string sid)
		{
			// Each call replaces the container, so cookies from any earlier session are dropped;
			// the same container is then passed to the later track feed and track URL requests so
			// they send the cookies set here. It is kept only once the xt value is read, so a failed
			// setup is tried again by the next call.
			var cookieContainer = new CookieContainer();

			var restRequest = new RestRequest("music/listen?u=0");

			restRequest.Method = Method.GET;

			restRequest.AddHeader("Cookie", string.Concat("SID=", sid));

			// Redirects are followed and the shared container is passed so cookies set along the
			// redirect chain are collected before the xt value is read.
			var result = await ExecuteAsync(Host("https://play.google.com"), restRequest, authToken, cookieContainer, true);

			var restResponse = result as RestResponse;

			if (restResponse == null)
			{
				throw new NullReferenceException("SetCookies() - restResponse");
			}

			string value;

			// Without an xt value the later service calls cannot be built, so the session is
			// treated as failed and an exception is thrown instead of storing null.
			if (!Utilities.TryGetXtCookie(restResponse, out value))
			{
				throw new NullReferenceException("SetCookies() - restResponseCookie");
			}

			XtCookie = value;
			CookieContainer = cookieContainer;
		}
		// ------------------------------------------------------------------
		/// <summary>
		/// Gets the status async.
		/// </summary>
		/// <param name="authToken">The auth token.</param>
		/// <param name="sid">The sid.</param>
		/// <returns></returns>
		/// <exception cref="System.NullReferenceException">GetStatusAsync() - restResponse</exception>
		public async Task<WebGetStatus> GetStatusAsync(
			string authToken,
			string sid)
		{
			// The session is set up lazily on first use; once CookieContainer is set, later calls
			// reuse XtCookie and never refresh it, even when a different sid is passed.
			if (CookieContainer == null)
			{
				await SetCookies(authToken, sid);
			}
			
			var restRequest = new RestRequest("music/services/getstatus");

			restRequest.RequestFormat = DataFormat.Json;
			restRequest.Method = Method.POST;

			restRequest.AddParameter("u", 0);
			restRequest.AddParameter("xt", XtCookie);

			// No container is passed here, so ExecuteAsync uses a fresh empty one and only the
			// Authorization header and the xt form value go with this request.
			var result = await ExecuteAsync(Host("https://play.google.com"), restRequest, authToken);

			var restResponse = result as RestResponse;
			
			if (restResponse == null)
			{
				throw new NullReferenceException("GetStatusAsync() - restResponse");
			}

			var content = restResponse.Content;

			return JsonSerializer.DeserializeFromString<WebGetStatus>(content);
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Gets the track feed async.
		/// </summary>
		/// <param name="authToken">The auth token.</param>
		/// <param name="sid">The sid.</param>
		/// <param name="requestTime">The request time.</param>
		/// <param name="nextPageToken">The next page token.</param>
		/// <returns></returns>
		public async Task<WebTrackFeed> GetTrackFeedAsync(
			string authToken,
			string sid,
			long requestTime,
			string nextPageToken = "0")
		{
			// Requires a signed-in session; the first call of any service method fetches the
			// cookies and xt value.
			if (CookieContainer == null)
			{
				await SetCookies(authToken, sid);
			}

			var post = new WebTrackFeedAsPostRequest();

			post.LastUpdated = requestTime;
			// The default "0" asks for the first page; pass the continuation token from the
			// previous feed to get the next one.
			post.ContinuationToken = nextPageToken;

			var requestData = JsonSerializer.SerializeToString(post);

			var restRequest = new RestRequest("music/services/loadalltracks");

			restRequest.RequestFormat = DataFormat.Json;
			restRequest.Method = Method.POST;
			
			restRequest.AddParameter("json", requestData);
			restRequest.AddParameter("u", 0);
			restRequest.AddParameter("xt", XtCookie);

			var result = await ExecuteAsync(Host("https://play.google.com"), restRequest, authToken, CookieContainer, true);

			var restResponse = result as RestResponse;
			
			if (restResponse == null)
			{
				throw new NullReferenceException("GetTrackFeedAsync() - restResponse");
			}

			var content = restResponse.Content;

			// If the content cannot be parsed into a feed, the next line fails on a null feed.
			var feed = JsonSerializer.DeserializeFromString<WebTrackFeed>(content);

			// Read from the response headers of this call, so it reflects only the latest page
			// fetched.
			feed.UpdateClientAuth = Utilities.GetUpdateClientAuth(restResponse);

			return feed;
		}
		// ------------------------------------------------------------------
		/// <summary>
		/// Gets the play list feed async.
		/// </summary>
		/// <param name="authToken">The auth token.</param>
		/// <param name="sid">The sid.</param>
		/// <returns></returns>
		/// <exception cref="System.NullReferenceException">GetPlaylistFeedAsync() - restResponse</exception>
		public async Task<WebPlaylistFeed> GetPlaylistFeedAsync(
			string authToken,
			string sid)
		{
			// Uses the same lazy session setup as the other service calls.
			if (CookieContainer == null)
			{
				await SetCookies(authToken, sid);
			}

			var restRequest = new RestRequest("music/services/loadplaylist");

			restRequest.RequestFormat = DataFormat.Json;
			restRequest.Method = Method.POST;

			restRequest.AddParameter("u", 0);
			restRequest.AddParameter("xt", XtCookie);

			var result = await ExecuteAsync(Host("https://play.google.com"), restRequest, authToken);

			var restResponse = result as RestResponse;
			
			if (restResponse == null)
			{
				throw new NullReferenceException("GetPlaylistFeedAsync() - restResponse");
			}

			var content = restResponse.Content;

			return JsonSerializer.DeserializeFromString<WebPlaylistFeed>(content);
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Gets the track URL async.
		/// </summary>
		/// <param name="authToken">The auth token.</param>
		/// <param name="sid">The sid.</param>
		/// <param name="songId">The song id.</param>
		/// <param name="sjsaid">The sjsaid.</param>
		/// <returns></returns>
		public async Task<TrackUrl> GetTrackUrlAsync(
			string authToken,
			string sid,
			Guid songId,
			Guid sjsaid)
		{
			// The Guid is sent in its default hyphenated text form.
			return await GetTrackUrlAsync(authToken, sid, songId.ToString(), sjsaid);
		}
		// ------------------------------------------------------------------
		/// <summary>
		/// Gets the track URL async.
		/// </summary>
		/// <param name="authToken">The auth token.</param>
		/// <param name="sid">The sid.</param>
		/// <param name="songId">The song id.</param>
		/// <param name="sjsaid">The sjsaid.</param>
		/// <returns></returns>
		public async Task<TrackUrl> GetTrackUrlAsync(
			string authToken,
			string sid,
			string songId,
			Guid sjsaid)
		{
			if (CookieContainer == null)
			{
				await SetCookies(authToken, sid);
			}

			var restRequest = new RestRequest("music/play");

			restRequest.Method = Method.GET;

			restRequest.AddParameter("songid", songId);
			restRequest.AddParameter("pt", "e");
			restRequest.AddParameter("dt", "pc");
			// Asks for the stream at 320 kbps starting at position 0.
			restRequest.AddParameter("targetkbps", "320");
			restRequest.AddParameter("start", "0");

			var result = await ExecuteAsync(Host("https://play.google.com"), restRequest, authToken, CookieContainer, true);

			var restResponse = result as RestResponse;
			// Returns null rather than throwing when no RestResponse comes back, unlike the feed
			// methods.
			return restResponse == null ? null : JsonSerializer.DeserializeFromString<TrackUrl>(restResponse.Content);
		}
		// ------------------------------------------------------------------
		public async Task<Stream> GetAlbumArtAsync(string albumArtUrl)
		{
			Uri imageUri;

			// A null, empty or relative address gives null instead of throwing.
			var isValidUri = Uri.TryCreate(albumArtUrl, UriKind.Absolute, out imageUri);

			if (!isValidUri)
			{
				return null;
			}

			var request = (HttpWebRequest)WebRequest.Create(imageUri);
			var response = (HttpWebResponse)await request.GetResponseAsync();

			// Any status other than 200 gives null; the caller must handle null as well as a
			// stream.
			if (response.StatusCode != HttpStatusCode.OK)
			{
				response.Dispose();
				return null;
			}

			// Callers own the returned stream; closing it ends the response (disposing the response
			// here would close the stream before it is read).
			return response.GetResponseStream();
		}
		// ------------------------------------------------------------------
		public async Task<T> ExecuteAsync<T>(
			string baseUrl,
			RestRequest restRequest,
			string authToken,
			CookieContainer cookieContainer=null)
			where T : new()
		{
			var restClient = new RestClient(baseUrl)
			{
				CookieContainer = cookieContainer ?? new CookieContainer(),
				UserAgent = "RestSharp gzip"
			};

			restClient.AddHandler("application/json", new RestSharpJsonDeserializer());

			restRequest.AddHeader("Accept-Encoding", "gzip");
			restRequest.AddHeader("Authorization", string.Concat("GoogleLogin auth=", authToken));

			return await restClient.ExecuteTask<T>(restRequest);
		}
		// ------------------------------------------------------------------
		public async Task<object> ExecuteAsync(
			string baseUrl,
			RestRequest restRequest,
			string authToken,
			CookieContainer cookieContainer = null,
			bool followRedirects = false)
		{
			// A new client is built for each call; when no container is given, cookies from this
			// request are lost after it returns.
			var restClient = new RestClient(baseUrl)
			{
				CookieContainer = cookieContainer ?? new CookieContainer(),
				UserAgent = "RestSharp gzip",
				FollowRedirects = followRedirects
			};

			// These headers are added to the request object passed in, so reusing one RestRequest
			// for several calls adds them again.
			restRequest.AddHeader("Accept-Encoding", "gzip");
			restRequest.AddHeader("Authorization", string.Concat("GoogleLogin auth=", authToken));

			return await restClient.ExecuteTask(restRequest);
		}
		// ------------------------------------------------------------------
		/// <summary>
		/// FENSALIX_GOOGLE_URL, when set, stands in for the host the code names.
		/// </summary>
		private static string Host(string url)
		{
			return Environment.GetEnvironmentVariable("FENSALIX_GOOGLE_URL") ?? url;
		}
		// ------------------------------------------------------------------
		#endregion Methods
	}
}
