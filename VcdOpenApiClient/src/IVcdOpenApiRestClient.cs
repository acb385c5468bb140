/*
 * Internal contract for typed REST calls. Only Get takes an ignoreErrors flag, which defaults to
 * false.
 */
using RestSharp;

namespace VcdOpenApiClient
{
    interface IVcdOpenApiRestClient
    {
        IRestResponse<T> Get<T>(IRestRequest restRequest, bool ignoreErrors = false);
        IRestResponse<T> Post<T>(IRestRequest restRequest);
        IRestResponse<T> Put<T>(IRestRequest restRequest);
        IRestResponse<T> Delete<T>(IRestRequest restRequest);
    }
}
