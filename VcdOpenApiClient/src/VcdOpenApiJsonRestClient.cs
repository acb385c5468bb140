/*
 * Configures a RestSharp client for JSON. It supplies "json" as the content type to the base
 * client, and when the base passes in a RestSharp client it adds a certificate check and
 * Newtonsoft serialization with camelCase names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using System.Net;
using System.Net.Security;
using VcdOpenApiClient.Authentication;
using VcdOpenApiClient.Implementation;

namespace VcdOpenApiClient
{
    internal class VcdOpenApiJsonRestClient : VcdOpenApiRestClientBase
    {
        /// <summary>
        /// Passes the host URL and authenticator to the base client unchanged.
        /// </summary>
        public VcdOpenApiJsonRestClient(string hostUrl, VcdAuthenticator vcdOpenApiAuthenticator) :
             base(hostUrl, vcdOpenApiAuthenticator)
        {
        }

        /// <summary>
        /// The base class reads this to pick the JSON content type.
        /// </summary>
        protected override string ContentType { get => "json"; }

        protected override void ConfigureRestClient(IRestClient restClient)
        {
            // Accepts a certificate only when there are no policy errors; a lab's self-signed
            // certificate must be trusted on the machine.
            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            // Null properties are left out of request bodies, while default values such as 0 or
            // false are still sent; no type metadata is written.
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                DefaultValueHandling = DefaultValueHandling.Include,
                TypeNameHandling = TypeNameHandling.None,
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.None,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            };

            // Replaces RestSharp's default serializer, so these settings apply to both requests
            // and responses.
            restClient.UseNewtonsoftJson(jsonSerializerSettings);
        }
    }
}
