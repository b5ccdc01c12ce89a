/*
 * Plain bag of auto-properties with no logic of its own. MusicManager loads an instance through
 * Helper.GetAppSettings, rewrites the playlist and shuffle fields, and writes the whole object
 * back with Helper.SaveAppSettings. This is how the desired playback state is handed from one call
 * to the next.
 */
using System;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.Windows;
using Fensalix.Core.Model;

namespace Fensalix.Core.Model
{
    public class AppSettings
    {
        public String Email { get; set; }
        public Boolean RememberEmail { get; set; }
        public String AuthToken { get; set; }
        public String Sid { get; set; }
        public long RequestTime { get; set; }
        public Boolean IgnoreTheAndA { get; set; }
        public PlaylistType PlaylistType { get; set; }
        public Direction Direction { get; set; }

        // Shuffle
        public Boolean IsShuffling { get; set; }
        /// <summary>
        /// MusicManager sets this true when a playlist is chosen while shuffling, but never sets it
        /// false, so a true value stays until other code clears it.
        /// </summary>
        public bool IsShuffleStartingTrackRelevant { get; set; }
        /// <summary>
        /// When a specific track is picked without shuffle, MusicManager copies the previous
        /// IsShuffling value here. Turning shuffle off therefore yields true. Choosing a new
        /// playlist sets it false.
        /// </summary>
        public bool ResetCurrentTrackNumber { get; set; }
        /// <summary>
        /// Set true whenever a new source list is chosen. Set false when only the now-playing track
        /// changes within the current list.
        /// </summary>
        public bool ReShuffleTracks { get; set; }

        // Repeat
        public int RepeatFlag { get; set; }

        // Now Playing desired state
        public Guid? NowPlayingTrackId { get; set; }
        /// <summary>
        /// The artist/album/song/genre InitPlaylist overload writes all four of these ids from its
        /// arguments, so the ones it was not given become null.
        /// </summary>
        public int? SelectedArtistId { get; set; }
        public int? SelectedAlbumId { get; set; }
        public Guid? SelectedSongsId { get; set; }
        public Guid? SelectedSongId { get; set; }
        public Guid? SelectedPlaylistId { get; set; }
        public int? SelectedGenreId { get; set; }

        public Guid CurrentTrackId { get; set; }
        public Guid CurrentPlaylistTrackId { get; set; }
        /// <summary>
        /// Copied from the currentTrackNumber passed to InitPlaylist, which defaults to 0.
        /// </summary>
        public int CurrentTrackNumber { get; set; }
        public int TotalNumberOfTracks { get; set; }

        public string VersionNumber { get; set; }
        public bool HasRunBefore { get; set; }
        public bool FetchArtistArt { get; set; }
    }
}
