/*
 * Holds the host and the credentials. The host becomes an https base URL, and the password is left
 * out of JSON serialization.
 */
using Newtonsoft.Json;

namespace VcdOpenApiClient.Authentication
{
    public class VcdOpenApiConnectionSettings
    {
        public string Host { get; set; }
        public string UserName { get; set; }

        /// <summary>
        /// Newtonsoft skips this property, so serialized settings carry no password.
        /// </summary>
        [JsonIgnore]
        public string Password { get; set; }

        public string GetHostUrl() => $"https://{Host}";
    }
}
