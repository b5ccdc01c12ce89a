using System.Runtime.Serialization;

namespace Fensalix.Google.Dtos
{
    [DataContract]
    public class WebPostRequest
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }

    [DataContract]
    public class WebPostRequest2
    {
        /// <summary>
        /// Serialized under the JSON key lastUpdated, not id.
        /// </summary>
        [DataMember(Name = "lastUpdated")]
        public int Id { get; set; }
    }
}
