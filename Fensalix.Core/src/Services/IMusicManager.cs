/*
 * Declares three ways to start a playlist: from strings, from a PlaylistType with an optional
 * Guid, or from optional artist, album, song or genre ids.
 */
using System;

namespace Fensalix.Core.Services
{
    public interface IMusicManager
    {
        void InitPlaylistExternal(string playlistType, string id, string currentTrackNumber);
        void InitPlaylist(Fensalix.Core.Model.PlaylistType playlistType, Guid? playlistId = null, int currentTrackNumber = 0, bool isShuffling = false, Guid? nowPlayingTrackId = null);
        void InitPlaylist(int? artistId = null, int? albumId = null, Guid? songId = null, int? genreId = null, int currentTrackNumber = 0, bool isShuffling = false);
    }
}
