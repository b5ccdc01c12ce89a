/*
 * Adapts ServiceStack.Text JSON output to RestSharp's ISerializer; only Serialize does work, and
 * it reads none of the four settable properties.
 */
using RestSharp.Serializers;
using ServiceStack.Text;

namespace Fensalix.Google
{
    public class RestSharpDataContractJsonSerializer : ISerializer
    {
        public string Serialize(object obj)
        {
            return JsonSerializer.SerializeToString(obj);
        }

        public string RootElement { get; set; }
        public string Namespace { get; set; }
        public string DateFormat { get; set; }
        public string ContentType { get; set; }
    }
}
