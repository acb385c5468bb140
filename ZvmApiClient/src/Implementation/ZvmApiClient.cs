/*
 * Sends a plain GET to the base address. Non-success statuses and failed connections both give
 * false.
 */
using RestSharp;
using ZvmApiClient.Contracts;

namespace ZvmApiClient.Implementation;

public class ZvmApiClient : IZvmApiClient
{
    public bool CheckZvmConnection(string zvmUrl)
    {
        var response = new RestClient(zvmUrl).Get(new RestRequest());
        return response.IsSuccessful;
    }
}
