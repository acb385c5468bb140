/*
 * Adds the stored session token as the x-ixdavan-session header on each request RestSharp sends;
 * SetBearerToken can swap the token later.
 */
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Validation;

namespace ZcmApiClient.Authentication;

public class ZcmRestSharpAuthenticator : IAuthenticator
{
    private string? _accessToken;
    public ZcmRestSharpAuthenticator(string accessToken) => SetBearerToken(accessToken);

    public void SetBearerToken(string accessToken)
    {
        Ensure.NotEmpty(accessToken, nameof(accessToken));
        
        _accessToken = accessToken;
    }
    
    public void Authenticate(IRestClient client, IRestRequest request)
    {
        // AddOrUpdateParameter replaces an existing header of the same name, so a request retried
        // after re-login carries only the new token.
        request.AddOrUpdateParameter("x-ixdavan-session", _accessToken, ParameterType.HttpHeader);
    }
}
