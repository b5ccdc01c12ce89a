/*
 * Data-contract shapes for paging through a track feed: two request bodies and the reply, which
 * carries a continuation token and flag alongside the tracks.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fensalix.Google.Dtos
{
    [DataContract]
    public class FeedAsPostRequest
    {
        /// <summary>
        /// Keys with hyphens such as max-results cannot be C# identifiers, so the Name value maps
        /// the key.
        /// </summary>
        [DataMember(Name = "max-results")]
        public int MaxResults { get; set; }

        [DataMember(Name = "start-token")]
        public string StartToken { get; set; }
    }

    [DataContract]
    public class WebTrackFeedAsPostRequest
    {
        [DataMember(Name = "lastUpdated")]
        public long LastUpdated { get; set; }

        [DataMember(Name = "continuationToken")]
        public string ContinuationToken { get; set; }
    }

    [DataContract]
    public class WebTrackFeed
    {
        [DataMember(Name = "playlistId")]
        public string PlaylistId { get; set; }

        [DataMember(Name = "requestTime")]
        public long RequestTime { get; set; }

        [DataMember(Name = "continuationToken")]
        public string ContinuationToken { get; set; }

        [DataMember(Name = "differentialUpdate")]
        public bool DifferentialUpdate { get; set; }

        [DataMember(Name = "playlist")]
        public List<WebTrack> Playlist { get; set; }

        [DataMember(Name = "continuation")]
        public bool Continuation { get; set; }

        /// <summary>
        /// With no DataMember attribute inside a DataContract type, this property is left out by
        /// serializers that honour the contract.
        /// </summary>
        public string UpdateClientAuth { get; set; }
    }
}
