/*
 * Login creates a RestClient for the settings' host URL, configures JSON handling and headers, and
 * authenticates. It stores the client and the authenticator for later calls, so it must run before
 * any verb method. Each verb method runs its call through ExecuteRequest. On a 401, ExecuteRequest
 * logs in again with the stored credentials and repeats the call once. Any response still
 * unsuccessful becomes an InvalidOperationException.
 */
using System.Net;
using System.Net.Security;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using ZcmApiClient.Authentication;
using ZcmApiClient.Contracts;
using ZcmApiClient.Resources;

namespace ZcmApiClient.Implementation;

public class ZcmApiRestClient : IZcmApiRestClient
{
    private IRestClient? _zcmRestClient;
    private ZcmApiAuthenticator? _zcmApiAuthenticator;

    public void Login(ZcmApiConnectionSettings zcmApiConnectionSettings)
    {
        _zcmRestClient = new RestClient(zcmApiConnectionSettings.GetHostUrl());
        ConfigureRestClient(_zcmRestClient);
        _zcmApiAuthenticator = new ZcmApiAuthenticator(_zcmRestClient, zcmApiConnectionSettings);

        _zcmApiAuthenticator.Authenticate();
    }

    private void ConfigureRestClient(IRestClient restClient)
    {
        // The handler goes on the static ServicePointManager, so it is process-wide, and another
        // is added each time Login runs. It accepts a certificate only when there are no SSL
        // policy errors.
        ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
        restClient.UseNewtonsoftJson();
        // Default headers apply to every request sent through this client, the session request
        // included.
        restClient.AddDefaultHeader("Accept", "application/json");
        restClient.AddDefaultHeader("Content-Type", "application/json");
    }

    public IRestResponse<T> Delete<T>(IRestRequest restRequest)
    {
        return ExecuteRequest(() => _zcmRestClient.Delete<T>(restRequest));
    }

    public IRestResponse<T> Get<T>(IRestRequest restRequest)
    {
        return ExecuteRequest(() => _zcmRestClient.Get<T>(restRequest));
    }

    public IRestResponse<T> Post<T>(IRestRequest restRequest)
    {
        return ExecuteRequest(() => _zcmRestClient.Post<T>(restRequest));
    }

    public IRestResponse<T> Put<T>(IRestRequest restRequest)
    {
        return ExecuteRequest(() => _zcmRestClient.Put<T>(restRequest));
    }

    private IRestResponse<T> ExecuteRequest<T>(Func<IRestResponse<T>> requestFunc)
    {
        var response = requestFunc.Invoke();

        // Only one retry is made. Authenticate replaces the client's authenticator, so the
        // repeated call sends the new token; a second 401 falls through to the throw below.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            _zcmApiAuthenticator.Authenticate();
            response = requestFunc.Invoke();
        }

        if (response.IsSuccessful == false)
        {
            // Any response still unsuccessful ends here, including one with no HTTP status because
            // the request never completed.
            throw new InvalidOperationException(response.StatusDescription);
        }

        return response;
    }
}
