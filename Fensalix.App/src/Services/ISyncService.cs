/*
 * Declares asynchronous syncing of tracks and playlists with token and sid, album art syncing, and
 * tile and artist art fetches by id.
 */
using System;
using System.Threading.Tasks;

namespace Fensalix.App.Services {
    public interface ISyncService {          
        Task<SyncAllTracksResponse> SyncAllTracksAsync(string authToken, string sid, long requestTime);
        Task<object> SyncPlaylistsAsync(string authToken, string sid);    
        Task<object> SyncAlbumArtAsync();
        Task GetAlbumTileArtAsync(int albumId);
        Task GetArtistTileArtAsync(int artistId);
        /// <summary>
        /// Unlike the others, this also reports through a callback taking a nullable int.
        /// </summary>
        Task<object> GetArtistArtAsync(int artistId, Action<int?> completed);
    }        
}
