/*
 * Holds a track's address, read from the reply's url member.
 */
using System.Runtime.Serialization;

namespace Fensalix.Google.Dtos
{
    [DataContract]
    public class TrackUrl
    {
        [DataMember(Name = "url")]
        public string Url { get; set; }
    }
}
