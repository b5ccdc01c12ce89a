using System.Runtime.Serialization;

namespace Fensalix.Google.Dtos
{
    /// <summary>
    /// One track of the track feed. A deleted track comes in a later feed with Deleted set.
    /// </summary>
    [DataContract]
    public class WebTrack
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "artist")]
        public string Artist { get; set; }

        [DataMember(Name = "album")]
        public string Album { get; set; }

        [DataMember(Name = "genre")]
        public string Genre { get; set; }

        [DataMember(Name = "track")]
        public int Track { get; set; }

        [DataMember(Name = "year")]
        public int Year { get; set; }

        [DataMember(Name = "durationMillis")]
        public double DurationMillis { get; set; }

        /// <summary>
        /// May be protocol-relative ("//host/path"); see ServiceHelper.ParseAlbumArtUrl.
        /// </summary>
        [DataMember(Name = "albumArtUrl")]
        public string AlbumArtUrl { get; set; }

        [DataMember(Name = "artistNorm")]
        public string ArtistNorm { get; set; }

        [DataMember(Name = "albumNorm")]
        public string AlbumNorm { get; set; }

        [DataMember(Name = "deleted")]
        public bool Deleted { get; set; }
    }
}
