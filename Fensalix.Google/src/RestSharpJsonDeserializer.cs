using RestSharp;
using RestSharp.Deserializers;
using ServiceStack.Text;

namespace Fensalix.Google
{
    /// <summary>
    /// Deserialize delegates to ServiceStack.Text, like the serializer beside it, and reads none
    /// of the other properties.
    /// </summary>
    public class RestSharpJsonDeserializer : IDeserializer
    {
        public T Deserialize<T>(IRestResponse response)
        {
            return JsonSerializer.DeserializeFromString<T>(response.Content);
        }

        public string RootElement { get; set; }
        public string Namespace { get; set; }
        public string DateFormat { get; set; }
    }
}
