using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using System.Net;
using VcdOpenApiClient.Authentication;
using VcdOpenApiClient.Implementation;

namespace VcdOpenApiClient
{
    internal class VcdOpenApiJsonRestClient : VcdOpenApiRestClientBase
    {
        public VcdOpenApiJsonRestClient(string hostUrl, VcdAuthenticator vcdOpenApiAuthenticator) :
             base(hostUrl, vcdOpenApiAuthenticator)
        {
        }

        protected override string ContentType { get => "json"; }

        protected override void ConfigureRestClient(IRestClient restClient)
        {
            // This is required in the lab since SSL certificates are self signed.
            ServicePointManager.ServerCertificateValidationCallback += delegate { return true; };

            var jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                DefaultValueHandling = DefaultValueHandling.Include,
                TypeNameHandling = TypeNameHandling.None,
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.None,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            };

            restClient.UseNewtonsoftJson(jsonSerializerSettings);
        }
    }
}
