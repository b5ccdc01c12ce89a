/*
 * Data-contract shapes for a playlist feed: two lists of the same WebPlaylist type, one per JSON
 * key, each playlist holding its own entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fensalix.Google.Dtos
{
    [DataContract]
    public class WebPlaylistFeed
    {
        [DataMember(Name = "playlists")]
        public List<WebPlaylist> Playlists { get; set; }

        [DataMember(Name = "magicPlaylists")]
        public List<WebPlaylist> MagicPlaylists { get; set; }
    }

    [DataContract]
    public class WebPlaylist
    {
        [DataMember(Name = "playlistId")]
        public string PlaylistId { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "playlist")]
        public List<WebPlaylistEntry> Playlist { get; set; }

        [DataMember(Name = "unavailableTrackCount")]
        public int UnavailableTrackCount { get; set; }

        /// <summary>
        /// Only a flag; unlike WebTrackFeed, no continuation token is carried here.
        /// </summary>
        [DataMember(Name = "continuation")]
        public bool Continuation { get; set; }
    }
}
