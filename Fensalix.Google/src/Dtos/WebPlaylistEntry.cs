using System.Runtime.Serialization;

namespace Fensalix.Google.Dtos
{
    /// <summary>
    /// Id is the track's id; PlaylistEntryId is the entry's own.
    /// </summary>
    [DataContract]
    public class WebPlaylistEntry
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "playlistEntryId")]
        public string PlaylistEntryId { get; set; }
    }
}
