/*
 * Wraps one RestSharp client for a single media type and adds shared authentication, versioned
 * Accept headers and error handling. Subclasses supply the media type and any extra client setup,
 * and the versioned Accept header exists only after SetApiVersion has run. Each verb goes through
 * ExecuteRequest, which re-authenticates and retries once on 401 and throws on failure. Tokens
 * published by the shared authenticator are installed on this client until Dispose unsubscribes.
 */
using System;
using System.Net;
using NLog;
using RestSharp;
using VcdOpenApiClient.Authentication;
using VcdOpenApiClient.Contracts;

namespace VcdOpenApiClient.Implementation;

public abstract class VcdOpenApiRestClientBase : IVcdOpenApiRestClient, IDisposable, IVcdVersionSetter
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly IRestClient _vcdRestClient;
    private VcdAuthenticator _vcdOpenApiAuthenticator;

    protected abstract string ContentType { get; }

    protected VcdOpenApiRestClientBase(string hostUrl, VcdAuthenticator vcdOpenApiAuthenticator)
    {
        _vcdOpenApiAuthenticator = vcdOpenApiAuthenticator;
        _vcdRestClient = new RestClient(hostUrl);

        // With this subscription, each token the shared authenticator publishes becomes this
        // RestClient's authenticator.
        _vcdOpenApiAuthenticator.OnVcdTokenUpdated += UpdateAuthToken;
    }

    public void SetApiVersion(Version apiVersion)
    {
        var apiVersionString = apiVersion.ToString(2);

        ConfigureRestClient(_vcdRestClient);

        // Removing the old header first keeps a single Accept header when the version is set
        // again; for example, Version(35,0) with a json ContentType gives
        // application/json;version=35.0.
        _vcdRestClient.RemoveDefaultParameter(Consts.AcceptTitle);
        _vcdRestClient.AddDefaultHeader(Consts.AcceptTitle, $"application/{ContentType};version={apiVersionString}");
    }

    public string ApiVersion { get; set; }

    public IRestResponse<T> Delete<T>(IRestRequest restRequest)
    {
        return ExecuteRequest(() => _vcdRestClient.Delete<T>(restRequest));
    }

    public IRestResponse<T> Get<T>(IRestRequest restRequest, bool ignoreErrors = false)
    {
        return ExecuteRequest(() => _vcdRestClient.Get<T>(restRequest), ignoreErrors);
    }

    public IRestResponse<T> Post<T>(IRestRequest restRequest)
    {
        return ExecuteRequest(() => _vcdRestClient.Post<T>(restRequest));
    }

    public IRestResponse<T> Put<T>(IRestRequest restRequest)
    {
        return ExecuteRequest(() => _vcdRestClient.Put<T>(restRequest));
    }

    public void Dispose()
    {
        _vcdOpenApiAuthenticator.OnVcdTokenUpdated -= UpdateAuthToken;
    }

    protected abstract void ConfigureRestClient(IRestClient restClient);

    private void UpdateAuthToken(object? sender, VcdAuthenticateEventArgs e)
    {
        _vcdRestClient.Authenticator = e.Token;
    }

    private IRestResponse<T> ExecuteRequest<T>(Func<IRestResponse<T>> requestFunc, bool ignoreErrors = false)
    {
        var response = requestFunc.Invoke();

        // A 401 triggers one re-authentication and one retry. A second 401 is thrown like any
        // other failure, unless ignoreErrors hands the failed response back to the caller.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            _vcdOpenApiAuthenticator.Authenticate();
            // The closure runs again on the same request object, so the retry sends the same
            // parameters with the new token.
            response = requestFunc.Invoke();
        }

        // Only Get lets callers pass ignoreErrors; the other verbs always throw here on an
        // unsuccessful response, with the status description as the message.
        if (!response.IsSuccessful && !ignoreErrors)
        {
            _logger.Error($"An error occued while executing request. StatusDescription = {response.StatusDescription}. Content = {response.Content}.");
            throw new InvalidOperationException(response.StatusDescription);
        }

        return response;
    }
}
