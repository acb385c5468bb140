/*
 * Transport contract: Login sets up the host and session first, then the verb methods send
 * requests and return typed responses.
 */
using RestSharp;
using ZcmApiClient.Resources;

namespace ZcmApiClient.Contracts;

public interface IZcmApiRestClient
{
    void Login(ZcmApiConnectionSettings connectionSettings);
    IRestResponse<T> Get<T>(IRestRequest restRequest);
    IRestResponse<T> Post<T>(IRestRequest restRequest);
    IRestResponse<T> Put<T>(IRestRequest restRequest);
    IRestResponse<T> Delete<T>(IRestRequest restRequest);
}
