using Newtonsoft.Json;

namespace ZcmApiClient.Resources;

public class ZcmApiConnectionSettings
{
    public string? Host { get; set; }

    public string? Port { get; set; }

    public string? UserName { get; set; }

    /// <summary>
    /// Kept out of serialized output so the password is not written when the settings object is
    /// turned into JSON.
    /// </summary>
    [JsonIgnore]
    public string? Password { get; set; }

    /// <summary>
    /// Always https; Host and Port are joined as given, so a null Port yields a trailing colon.
    /// </summary>
    public string GetHostUrl()
    {
        return "https://" + Host + ":" + Port;
    }

    public override string ToString()
    {
        return "Url = " + GetHostUrl() + " userName = " + UserName;
    }
}
