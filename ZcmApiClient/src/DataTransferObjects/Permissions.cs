/*
 * Action flags nested in ZorgApi.Permissions. Each flag reads the JSON boolean named in its
 * attribute and stays false when that field is absent.
 */
using Newtonsoft.Json;

namespace ZcmApiClient.DataTransferObjects;

public class Permissions
{
    [JsonProperty("CreateOrRemoveProtectionGroup")]
    public bool CreateOrRemoveProtectionGroup { get; set; }

    [JsonProperty("EnableCustomProfile")]
    public bool EnableCustomProfile { get; set; }

    [JsonProperty("Failover")]
    public bool Failover { get; set; }

    [JsonProperty("FailoverTest")]
    public bool FailoverTest { get; set; }

    [JsonProperty("Move")]
    public bool Move { get; set; }

    [JsonProperty("VcdVappMaintenanceMode")]
    public bool VcdVappMaintenanceMode { get; set; }
}
