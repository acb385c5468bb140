using RestSharp;
using RestSharp.Serialization.Xml;
using System.Net;
using System.Net.Security;
using VcdOpenApiClient.Authentication;

namespace VcdOpenApiClient.Implementation
{
    public class VcdOpenApiXmlRestClient : VcdOpenApiRestClientBase
    {
        public VcdOpenApiXmlRestClient(string hostUrl, VcdAuthenticator vcdOpenApiAuthenticator) :
             base(hostUrl, vcdOpenApiAuthenticator)
        {
        }

        protected override string ContentType { get => "*+xml"; }

        protected override void ConfigureRestClient(IRestClient restClient)
        {
            // Accepts a certificate only when there are no policy errors; a lab's self-signed
            // certificate must be trusted on the machine.
            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            restClient.UseDotNetXmlSerializer();
        }
    }
}
