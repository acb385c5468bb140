/*
 * Name and id pair that the UI plugin tenant publish calls send and return; null fields are left
 * out of the JSON.
 */
using Newtonsoft.Json;

namespace VcdOpenApiClient.DataTransferObjects;

public class EntityReference
{
    [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string? Name { get; set; }

    [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string? Id { get; set; }
}
