/*
 * Stand-in for the RestSharp.Serializers.NewtonsoftJson package, which the registry serves only for
 * RestSharp 108. It holds the one member the clients call, UseNewtonsoftJson, for RestSharp 106: it
 * registers a serializer that writes request bodies and reads JSON responses through Newtonsoft.Json
 * with the given settings, so the DTOs' JsonProperty names and Required rules hold on the wire.
 */
using Newtonsoft.Json;
using RestSharp.Deserializers;
using RestSharp.Serialization;

namespace RestSharp.Serializers.NewtonsoftJson
{
    public static class NewtonsoftJsonClientExtensions
    {
        public static IRestClient UseNewtonsoftJson(this IRestClient client, JsonSerializerSettings? settings = null)
        {
            var serializer = new NewtonsoftJsonRestSerializer(settings ?? new JsonSerializerSettings());
            return client.UseSerializer(() => serializer);
        }
    }

    public class NewtonsoftJsonRestSerializer : IRestSerializer
    {
        private readonly JsonSerializerSettings _settings;

        public NewtonsoftJsonRestSerializer(JsonSerializerSettings settings) => _settings = settings;

        public string ContentType { get; set; } = "application/json";

        public string[] SupportedContentTypes { get; } = { "application/json", "text/json", "text/x-json", "text/javascript", "*+json" };

        public DataFormat DataFormat => DataFormat.Json;

        public string Serialize(object obj) => JsonConvert.SerializeObject(obj, _settings);

        public string Serialize(Parameter parameter) => Serialize(parameter.Value!);

        public T Deserialize<T>(IRestResponse response) =>
            string.IsNullOrEmpty(response.Content) ? default! : JsonConvert.DeserializeObject<T>(response.Content, _settings)!;
    }
}
