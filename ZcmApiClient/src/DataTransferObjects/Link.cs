/*
 * Link object embedded in responses; Rel is typed object, so any JSON value deserializes into it.
 */
using Newtonsoft.Json;

namespace ZcmApiClient.DataTransferObjects;

public class Link
{
    [JsonProperty("href")]
    public Uri? Href { get; set; }

    [JsonProperty("identifier")]
    public string? Identifier { get; set; }

    [JsonProperty("rel")]
    public object? Rel { get; set; }

    [JsonProperty("type")]
    public string? Type { get; set; }
}
