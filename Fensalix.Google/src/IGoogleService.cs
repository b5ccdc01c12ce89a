/*
 * Declares the service calls: a login yields a ClientLoginResult whose AuthToken and Sid feed the
 * track-feed, playlist-feed and track-URL calls; album art needs neither.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Fensalix.Google.Dtos;

namespace Fensalix.Google
{
    public interface IGoogleService
    {
        Task<ClientLoginResult> GetAuthTokenAsync(string email, string password, string captchaAnswer = null, string captchaToken = null);

        Task<WebTrackFeed> GetTrackFeedAsync(string authToken, string sid, long requestTime, string nextPageToken = "0");

        Task<WebPlaylistFeed> GetPlaylistFeedAsync(string authToken, string sid);

        Task<Stream> GetAlbumArtAsync(string albumArtUrl);

        Task<TrackUrl> GetTrackUrlAsync(string authToken, string sid, Guid songId, Guid sjsaid);

        /// <summary>
        /// Same call, taking the song id as a string instead of a Guid.
        /// </summary>
        Task<TrackUrl> GetTrackUrlAsync(string authToken, string sid, string songId, Guid sjsaid);
    }
}
