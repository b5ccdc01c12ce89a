/*
 * Data-contract shapes for a status reply: track counts, an untyped upload-status list and a list
 * of advertised promo packs, each an AdvertisedPromoPack. Every serialized property carries an
 * explicit DataMember name, so JSON keys can differ from the C# names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fensalix.Google.Dtos
{
    [DataContract]
    public class WebGetStatus
    {
        [DataMember(Name = "availableTracks")]
        public int AvailableTracks { get; set; }

        [DataMember(Name = "totalTracks")]
        public int TotalTracks { get; set; }

        /// <summary>
        /// Elements are typed as object, so each entry comes back in whatever form the deserializer
        /// picks for an untyped value.
        /// </summary>
        [DataMember(Name = "uploadStatus")]
        public List<object> UploadStatus { get; set; }

        [DataMember(Name = "advertisedPromoPacks")]
        public List<AdvertisedPromoPack> AdvertisedPromoPacks { get; set; }
    }

    /// <summary>
    /// Keys in this type are snake_case while WebGetStatus uses camelCase; the Name values keep
    /// each property matched to its key.
    /// </summary>
    [DataContract]
    public class AdvertisedPromoPack
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "add_music_text")]
        public string AddMusicText { get; set; }

        [DataMember(Name = "promoted_in_skyjam")]
        public bool PromotedInSkyjam { get; set; }

        [DataMember(Name = "more_url")]
        public string MoreUrl { get; set; }

        [DataMember(Name = "read_more_line")]
        public string ReadMoreLine { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "release_date")]
        public string ReleaseDate { get; set; }

        [DataMember(Name = "included_in_signup")]
        public bool IncludedInSignup { get; set; }

        [DataMember(Name = "type")]
        public int Type { get; set; }

        [DataMember(Name = "tag_line")]
        public string TagLine { get; set; }

        [DataMember(Name = "add_music_url")]
        public string AddMusicUrl { get; set; }
    }
}
