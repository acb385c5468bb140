/*
 * Wraps the API filters address found after an MQTT install; new Uri throws if the text is not an
 * absolute URI.
 */
using System;

namespace VcdOpenApiClient.DataTransferObjects;

public class InstallMqttPluginResult
{
    public Uri ApiFiltersUri { get; }

    public InstallMqttPluginResult(string apiFiltersUri)
    {
        ApiFiltersUri = new Uri(apiFiltersUri);
    }
}
