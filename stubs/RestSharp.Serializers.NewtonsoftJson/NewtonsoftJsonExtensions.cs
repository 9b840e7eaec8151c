// Stand-in for the RestSharp.Serializers.NewtonsoftJson package for RestSharp 106: the only served
// version is built for RestSharp 108, which has no IRestClient. It has just the UseNewtonsoftJson
// extension that PrireNia calls, and hands the JSON work on to Newtonsoft.Json.
using Newtonsoft.Json;
using RestSharp.Serialization;

namespace RestSharp.Serializers.NewtonsoftJson
{
    public static class NewtonsoftJsonExtensions
    {
        public static IRestClient UseNewtonsoftJson(this IRestClient client)
        {
            return client.UseSerializer(() => new NewtonsoftJsonRestSerializer());
        }

        private class NewtonsoftJsonRestSerializer : IRestSerializer
        {
            public string ContentType { get; set; } = "application/json";

            public DataFormat DataFormat => DataFormat.Json;

            public string[] SupportedContentTypes { get; } =
                { "application/json", "text/json", "text/x-json", "text/javascript", "*+json" };

            public string Serialize(object obj) => JsonConvert.SerializeObject(obj);

            public string Serialize(Parameter parameter) => JsonConvert.SerializeObject(parameter.Value);

            public T Deserialize<T>(IRestResponse response) => JsonConvert.DeserializeObject<T>(response.Content);
        }
    }
}
