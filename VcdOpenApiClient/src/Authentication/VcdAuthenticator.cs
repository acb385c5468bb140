/*
 * Gets a bearer token from the server's provider sessions endpoint and hands it to subscribers of
 * OnVcdTokenUpdated. Authenticate posts with HTTP basic credentials read from the shared settings
 * object. If that attempt throws AuthenticationException, it retries once with "@system" added to
 * the user name. GetTokenFromAuthenicationResponse reads the access-token header only after
 * ValidateLoginResponse has turned every failed or tokenless response into an
 * AuthenticationException. SetApiVersion changes the Accept header on the same REST client, so
 * calling it before Authenticate makes the login request ask for that version.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using NLog;
using RestSharp;
using RestSharp.Authenticators;
using System.Net;
using System.Security.Authentication;
using VcdOpenApiClient.Contracts;

namespace VcdOpenApiClient.Authentication
{
    public class VcdAuthenticator : IVcdVersionSetter
    {
        public delegate void VcdTokenUpdateHandler(object sender, VcdAuthenticateEventArgs e);

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Added to the user name only on the retry path.
        /// </summary>
        private const string _systemUsernameSuffix = "@system";
        
        private readonly VcdOpenApiConnectionSettings _vcdOpenApiConnectionSettings;

        private readonly IRestClient _restClient;

        public event VcdTokenUpdateHandler OnVcdTokenUpdated;

        public VcdAuthenticator(VcdOpenApiConnectionSettings vcdOpenApiConnectionSettings)
        {
            _vcdOpenApiConnectionSettings = vcdOpenApiConnectionSettings;
            // The client is built once from Host, so changing Host later does not move it.
            // UserName and Password are read again on every authentication.
            _restClient = new RestClient(vcdOpenApiConnectionSettings.GetHostUrl());
        }

        public void SetApiVersion(Version apiVersion)
        {
            // Keeps major.minor only, for example Version 10.2.1 becomes "10.2".
            var latestVersion = apiVersion.ToString(2);
            // Removing the old header first stops repeated calls from piling up several Accept
            // headers.
            _restClient.RemoveDefaultParameter(Consts.AcceptTitle);
            _restClient.AddDefaultHeader(Consts.AcceptTitle, $"application/json;version={latestVersion}");
        }

        /// <summary>
        /// Only AuthenticationException from the first attempt triggers the retry. A failure on the
        /// second attempt reaches the caller.
        /// </summary>
        public void Authenticate()
        {
            try
            {
                AuthenticateWithSuffix();
            }
            catch (AuthenticationException)
            {
                AuthenticateWithSuffix(true);
            }
        }

        private void AuthenticateWithSuffix(bool tryAddSystemSuffix = false)
        {
            // Serializes logins, because each one swaps the shared client's Authenticator before
            // posting.
            lock (_restClient)
            {
                // For example "admin" becomes "admin@system". A name that already ends with the
                // suffix is left as is, so the retry repeats the same credentials.
                var userName = tryAddSystemSuffix && !_vcdOpenApiConnectionSettings.UserName.EndsWith(_systemUsernameSuffix) 
                    ? _vcdOpenApiConnectionSettings.UserName + _systemUsernameSuffix
                    : _vcdOpenApiConnectionSettings.UserName;
                // The basic authenticator stays set on the client after the login call.
                _restClient.Authenticator = new HttpBasicAuthenticator(userName, _vcdOpenApiConnectionSettings.Password);
                var request = new RestRequest("cloudapi/1.0.0/sessions/provider");
                // Validation throws before a JwtAuthenticator is built, so no event fires for a
                // failed login.
                var token = new JwtAuthenticator(GetTokenFromAuthenicationResponse(_restClient.Post(request)));
                NotifyTokenUpdate(token);
            }
        }

        private void NotifyTokenUpdate(JwtAuthenticator token)
        {
            // With no subscribers the token is dropped, because this class does not store it.
            if (OnVcdTokenUpdated == null)
            {
                return;
            }

            var authenticateEventArgs = new VcdAuthenticateEventArgs(token);
            // Handlers run on the calling thread while AuthenticateWithSuffix still holds the
            // lock.
            OnVcdTokenUpdated(this, authenticateEventArgs);
        }

        private static string GetTokenFromAuthenicationResponse(IRestResponse response)
        {
            var responseTokenHeader =
                response.Headers.FirstOrDefault(x => x.Name.Equals("X-VMWARE-VCLOUD-ACCESS-TOKEN"));
            ValidateLoginResponse(response, responseTokenHeader);
            // Validation has already thrown if the header or its value was missing, so Value is
            // non-null here.
            return responseTokenHeader.Value.ToString();
        }

        /// <summary>
        /// Every failed response ends in an AuthenticationException, which is what makes
        /// Authenticate retry. So does a successful response with no token header.
        /// </summary>
        private static void ValidateLoginResponse(IRestResponse response, Parameter responseTokenHeader)
        {
            if (!response.IsSuccessful)
            {
                // A 401 gets a credentials message. The listed codes get a generic message that
                // includes the status.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                        throw new AuthenticationException("Failed to login. make sure credentials are correct and try again.");
                    case HttpStatusCode.BadRequest:
                    case HttpStatusCode.NotFound:
                    case HttpStatusCode.Forbidden:
                    case HttpStatusCode.NotAcceptable:
                    case HttpStatusCode.ExpectationFailed:
                    case HttpStatusCode.InternalServerError:
                        throw new AuthenticationException(
                            $"Failed to login. The server refuses to fulfill the request, error code: {response.StatusCode}.");
                }

                // For an unlisted failure status, such as status 0 when no connection was made, a
                // missing token gets the connectivity hint. Otherwise the generic status message
                // is thrown.
                if (responseTokenHeader?.Value == null)
                {
                    throw new AuthenticationException(
                        "Unexpected error occurred. Please verify VCD IP, credentials and that connectivity to VCD is possible");
                }

                throw new AuthenticationException(
                    $"Failed to login. The server refuses to fulfill the request, error code: {response.StatusCode}.");
            }

            // A successful status that lacks the token header still counts as a failed login.
            if (responseTokenHeader?.Value == null)
            {
                throw new AuthenticationException(
                    "Unexpected error occurred. Please verify VCD IP, credentials and that connectivity to VCD is possible");
            }
        }
    }
}
