/*
 * Logs in to the ZCM API by posting HTTP basic credentials to the session endpoint, then swaps the
 * shared rest client's authenticator for one that sends the returned session token. The client
 * passed in is changed in place, so every later request made through it carries that token. A
 * failed login surfaces as an AuthenticationException.
 */
using System.Net;
using System.Security.Authentication;
using RestSharp;
using RestSharp.Authenticators;
using ZcmApiClient.Resources;

namespace ZcmApiClient.Authentication;

internal class ZcmApiAuthenticator
{
    private readonly IRestClient _restClient;
    private readonly ZcmApiConnectionSettings _zcmApiConnectionSettings;

    public ZcmApiAuthenticator(IRestClient restClient,
        ZcmApiConnectionSettings zcmApiConnectionSettings)
    {
        _restClient = restClient;
        _zcmApiConnectionSettings = zcmApiConnectionSettings;
    }

    public void Authenticate()
    {
        // Basic credentials are used only for this session request; they are replaced by the token
        // authenticator before Authenticate returns.
        _restClient.Authenticator = new HttpBasicAuthenticator(_zcmApiConnectionSettings.UserName, _zcmApiConnectionSettings.Password);
        var request = new RestRequest("/v1/session/add");

        var response = _restClient.Post(request);

        var token = GetTokenFromAuthenicationResponse(response);

        _restClient.Authenticator = new ZcmRestSharpAuthenticator(token);
    }

    private string GetTokenFromAuthenicationResponse(IRestResponse response)
    {
        // The header name is compared with string.Equals, so the match is ordinal and
        // case-sensitive.
        var ixdavanSessionHeader =
            response.Headers.FirstOrDefault(x => x.Name.Equals("x-ixdavan-session"));

        // Validation runs before the header's Value is read, so a missing header throws
        // AuthenticationException instead of failing on a null dereference.
        ValidateLoginResponse(response, ixdavanSessionHeader);

        return ixdavanSessionHeader.Value.ToString();
    }

    private static void ValidateLoginResponse(IRestResponse response, Parameter responseHeader)
    {
        // A failed 401 is reported as bad credentials, and a missing header, whatever the status,
        // as an unreachable host or port.
        if (response.IsSuccessful == false)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new AuthenticationException("Failed to login. make sure credentials are correct and try again.");
        }
        if (responseHeader?.Value == null) throw new AuthenticationException("Invalid ZCM IP or port");
    }
}
