/*
 * Data contracts for post requests, one carrying an id and one a lastUpdated integer.
 */
using System.Runtime.Serialization;

namespace Fensalix.Google.Dtos
{
    [DataContract]
    public class WebPostRequest
    {
        /// <summary>
        /// Serialized under the lowercase key id rather than the property name.
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }

    [DataContract]
    public class WebLastUpdatedPostRequest
    {
        [DataMember(Name = "lastUpdated")]
        public int LastUpdated { get; set; }
    }
}
