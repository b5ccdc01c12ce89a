/*
 * Turns a playlist choice into desired-playback state rather than playing anything. Each
 * InitPlaylist overload loads the settings, rewrites the playlist, shuffle and selection fields,
 * and saves the whole object back. InitPlaylistExternal accepts the same values as strings and
 * dispatches to one of the two overloads by playlist type.
 */
using System;
using Fensalix.Core.Model;
using System.Windows;

namespace Fensalix.Core.Services
{
    public class MusicManager : IMusicManager
    {

        /// <summary>
        /// Matching is case-sensitive, and an unknown playlistType falls through the switch,
        /// leaving settings untouched. A malformed number makes Convert.ToInt32 throw
        /// FormatException, and a malformed id does the same in new Guid. For example, "Album",
        /// "12", "3" gives albumId 12 and track 3.
        /// </summary>
        public void InitPlaylistExternal(String playlistType, String id, String currentTrackNumber)
        {
            switch (playlistType)
            {
                case "Artist":
                    InitPlaylist(artistId: Convert.ToInt32(id),
                                    currentTrackNumber: Convert.ToInt32(currentTrackNumber));
                    break;
                case "Album":
                    InitPlaylist(albumId: Convert.ToInt32(id),
                                    currentTrackNumber: Convert.ToInt32(currentTrackNumber));
                    break;
                // The id is not read here. The call takes the PlaylistType overload without a
                // playlistId, so SelectedPlaylistId is set to null.
                case "Songs":
                    InitPlaylist(playlistType: PlaylistType.Songs,
                                    currentTrackNumber: Convert.ToInt32(currentTrackNumber));
                    break;
                case "Song":
                    InitPlaylist(songId: new Guid(id),
                                    currentTrackNumber: Convert.ToInt32(currentTrackNumber));
                    break;
                case "Playlist":
                    InitPlaylist(playlistType: PlaylistType.Playlist,
                                    playlistId: new Guid(id), currentTrackNumber: Convert.ToInt32(currentTrackNumber));
                    break;
                case "Genre":
                    InitPlaylist(genreId: Convert.ToInt32(id),
                                    currentTrackNumber: Convert.ToInt32(currentTrackNumber));
                    break;
            }
        }

        /// <summary>
        /// Stores the desired playlist state in the app settings
        /// </summary>
        /// <param name="playlistType"></param>
        /// <param name="playlistId"></param>
        /// <param name="currentTrackNumber"></param>
        /// <param name="isShuffling"></param>
        /// <param name="nowPlayingTrackId"></param>
        public void InitPlaylist(PlaylistType playlistType, Guid? playlistId = null,
                            int currentTrackNumber = 0, bool isShuffling = false, Guid? nowPlayingTrackId = null)
        {
            // There are two modes. With nowPlayingTrackId, only the current track and shuffle
            // flags change and the selected playlist is kept. Without it, a new playlist is
            // selected.
            var appSettings = Helper.GetAppSettings();

            if (nowPlayingTrackId != null)
            {
                // If stored IsShuffling is true and this call passes false,
                // ResetCurrentTrackNumber becomes true. When the call keeps shuffling on, the
                // stored value is left as it was.
                if (!isShuffling)
                {
                    appSettings.ResetCurrentTrackNumber = appSettings.IsShuffling;
                }

                appSettings.NowPlayingTrackId = nowPlayingTrackId;
                appSettings.IsShuffling = isShuffling;
                // The list itself is unchanged, so the existing track order is kept instead of
                // being reshuffled.
                appSettings.ReShuffleTracks = false;
            }
            else
            {
                // The flag is only ever raised here. A non-shuffling call leaves whatever value
                // was stored before.
                if (isShuffling)
                    appSettings.IsShuffleStartingTrackRelevant = true;

                appSettings.PlaylistType = playlistType;
                appSettings.IsShuffling = isShuffling;
                appSettings.ReShuffleTracks = true;
                appSettings.ResetCurrentTrackNumber = false;
                // Artist and album selections are cleared, but SelectedSongId and SelectedGenreId
                // keep their old values in this overload.
                appSettings.SelectedArtistId = null;
                appSettings.SelectedAlbumId = null;
                appSettings.SelectedPlaylistId = playlistId;
                appSettings.CurrentTrackNumber = currentTrackNumber;
            }

            // Nothing is persisted until this call, so every change above is lost if it is skipped
            // or throws.
            Helper.SaveAppSettings(appSettings);
        }

        public void InitPlaylist(int? artistId = null, int? albumId = null, Guid? songId = null, int? genreId = null,
                            int currentTrackNumber = 0, bool isShuffling = false)
        {
            var appSettings = Helper.GetAppSettings();

            // The first non-null id wins, in order artist, album, song, genre. For example,
            // artistId 5 with albumId 7 gives Artist, yet both ids are stored below. With all of
            // them null, PlaylistType keeps its previous value.
            if (artistId != null)
                appSettings.PlaylistType = PlaylistType.Artist;
            else if (albumId != null)
                appSettings.PlaylistType = PlaylistType.Album;
            else if (songId != null)
                appSettings.PlaylistType = PlaylistType.Song;
            else if (genreId != null)
                appSettings.PlaylistType = PlaylistType.Genre;

            // A new source list is always chosen here, so the track order is always marked for
            // reshuffling.
            appSettings.ReShuffleTracks = true;
            // Shuffling goes on from the song at currentTrackNumber, as in the other overload.
            if (appSettings.IsShuffling)
                appSettings.IsShuffleStartingTrackRelevant = true;
            appSettings.ResetCurrentTrackNumber = false;
            appSettings.SelectedArtistId = artistId;
            appSettings.SelectedAlbumId = albumId;
            appSettings.SelectedSongId = songId;
            // This overload never picks a saved playlist, so any earlier playlist selection is
            // dropped.
            appSettings.SelectedPlaylistId = null;
            appSettings.SelectedGenreId = genreId;
            appSettings.CurrentTrackNumber = currentTrackNumber;

            Helper.SaveAppSettings(appSettings);
        }
    }
}
