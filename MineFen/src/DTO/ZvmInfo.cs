using Newtonsoft.Json;

namespace MineFen.DTO
{
    /// <summary>
    /// holds simple information on ZVM
    /// </summary>
    public class ZvmInfo(string name, Guid id, string ip)
    {
        /// <summary>
        /// Name of virtual manager
        /// </summary>
        [JsonProperty("name")]
        public string ZvmName { get; set; } = name;

        /// <summary>
        /// Id (NOT URN) of virtual manager
        /// </summary>
        [JsonProperty("id")]
        public Guid ZvmId { get; set; } = id;

        /// <summary>
        /// Public IP of virtual manager
        /// </summary>
        [JsonProperty("ip")]
        public string IpAddress { get; set; } = ip;

        /// <summary>
        /// Identity is the id alone; name and IP are ignored, which lets HashSet lookups find
        /// aliases by id.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is not ZvmInfo other)
            {
                return false;
            }
            return ZvmId == other.ZvmId;
        }

        /// <summary>
        /// Must stay consistent with Equals, hashing only ZvmId.
        /// </summary>
        public override int GetHashCode()
        {
            return ZvmId.GetHashCode();
        }
    }
}
