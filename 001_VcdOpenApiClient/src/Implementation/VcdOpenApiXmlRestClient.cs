using RestSharp;
using RestSharp.Serialization.Xml;
using System.Net;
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
            // This is required in the lab since SSL certificates are self signed.
            ServicePointManager.ServerCertificateValidationCallback += delegate { return true; };

            restClient.UseDotNetXmlSerializer();
        }
    }
}
