/*
 * Maps web DTO tracks and playlists onto local Track and Playlist models, and writes downloaded
 * image streams into isolated storage. ParseAlbumArtUrl normalises album-art links. The Create
 * methods build new models under a Guid the caller supplies, and the Update methods overwrite the
 * same fields on an existing model. Every member is static, and no state is shared between calls.
 */
namespace Fensalix.App.Services
{
    using Fensalix.Google.Dtos;
    using Fensalix.App.Models;
    using Fensalix.Core;
    using Fensalix.Core.Extensions;
    using Fensalix.Core.Model;
    using System;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;

    public class ServiceHelper
    {
        /// <summary>
        /// Parse the given url
        /// </summary>
        /// <param name="track">The track to parse to </param>
        public static string ParseAlbumArtUrl(WebTrack track)
        {
            if (track == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(track.AlbumArtUrl))
            {
                return null;
            }

            string albumArtUrl = track.AlbumArtUrl;

            if (albumArtUrl.StartsWith("//"))
            {
                albumArtUrl = "http:" + albumArtUrl;
            }

            // Contains looks anywhere in the URL, so a link that already carries the size suffix
            // is not given a second copy.
            if (!albumArtUrl.Contains(Constants.AlbumArtSizeSuffix))
            {
                albumArtUrl += Constants.AlbumArtSizeSuffix;
            }

            return albumArtUrl;
        }
        
        public static Track CreateTrack(WebTrack groupedTrack, Guid trackId)
        {
            // A null or empty title becomes "Unknown"; any other title goes through Truncate with
            // a limit of 200.
            var name = string.IsNullOrEmpty(groupedTrack.Title) ? "Unknown" : groupedTrack.Title.Truncate(200);

            return new Track
            {
                Id = trackId,
                TrackName = name,
                TrackNumber = groupedTrack.Track,
                DurationMilliseconds = (long)groupedTrack.DurationMillis,
                EstimatedSize = 0,
                TrackSortWord = "trackSortWord"
            };
        }

        public static void UpdateTrack(WebTrack groupedTrack, Track track)
        {
            // Sets the same fields with the same rules as CreateTrack, so an updated record
            // matches a newly created one in everything except its Id.
            var name = string.IsNullOrEmpty(groupedTrack.Title) ? "Unknown" : groupedTrack.Title.Truncate(200);
            track.TrackName = name;
            track.TrackNumber = groupedTrack.Track;
            track.DurationMilliseconds = (long)groupedTrack.DurationMillis;
            track.EstimatedSize = 0;
            track.TrackSortWord = "trackSortWord";
        }

        public static Playlist CreatePlaylist(WebPlaylist dtoPlaylist, Guid playlistId)
        {

            return new Playlist
            {
                Id = playlistId,
                PlaylistName = string.IsNullOrEmpty(dtoPlaylist.Title) ? "Unknown" : dtoPlaylist.Title.Truncate(120),
                IsDeleted = false
            };
        }

        public static void UpdatePlaylist(WebPlaylist dtoPlaylist, Playlist updatePlaylist)
        {
            // Titles here use a limit of 120 rather than the 200 used for tracks. IsDeleted is
            // reset, so updating a playlist that was marked deleted brings it back.
            updatePlaylist.PlaylistName = string.IsNullOrEmpty(dtoPlaylist.Title) ? "Unknown" : dtoPlaylist.Title.Truncate(120);
            updatePlaylist.IsDeleted = false;
        }

        public static void SaveImage(Stream responseStream, string fullPath)
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // An existing file is kept as it is and the stream is left unread. The caller
                // still owns responseStream and must dispose it.
                if (storage.FileExists(fullPath))
                {
                    return;
                }

                using (var stream = new IsolatedStorageFileStream(fullPath, FileMode.Create, storage))
                {
                    // Copies in 16 KB chunks until Read returns 0, so the image is never held in
                    // memory all at once.
                    var buffer = new byte[16 * 1024];

                    int count;
                    while ((count = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        stream.Write(buffer, 0, count);
                    }
                }
            }
        }
    }
}
