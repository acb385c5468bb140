/*
 * Turns a per-org list of ZVMs into the dictionary keyed by org id that is serialized into the
 * plugin bundle. Each ZVM is swapped for a matching entry from the alias set when one exists.
 */
using Newtonsoft.Json;
using MineFen.DTO;

namespace MineFen
{
    /// <summary>
    /// OptIn limits serialization to OrgToZvmMap; VcdApiVersion stays out of the JSON and is
    /// substituted into the bundle separately.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    /// <summary>
    /// mapping from Organization => Ixdavan vitual manager
    /// </summary>
    public class OrgVdcToIxdavanResourcesMapping
    {
        public OrgVdcToIxdavanResourcesMapping(Dictionary<OrgInfo, IEnumerable<ZvmInfo>> orgVdcToIxdavanResourceMapping, HashSet<ZvmInfo> zvmAliases)
        {
            SetUpOrgVdcToZvmMapping(orgVdcToIxdavanResourceMapping, zvmAliases);
        }

        [JsonProperty("OrgToZvmMap")]
        public Dictionary<string, IEnumerable<ZvmInfo>> OrgVdcToIxdavanResourceMapping { get; private set; }

        public string VcdApiVersion { get; set; } = null!;

        private void SetUpOrgVdcToZvmMapping(Dictionary<OrgInfo, IEnumerable<ZvmInfo>> orgVdcToIxdavanResourceMapping, HashSet<ZvmInfo> zvmAliases)
        {
            var orgToZvmMapping = new Dictionary<string, IEnumerable<ZvmInfo>>(orgVdcToIxdavanResourceMapping.Count);
            foreach (var orgZvmPair in orgVdcToIxdavanResourceMapping)
            {
                var zvmList = new List<ZvmInfo>(orgZvmPair.Value.Count());

                foreach (var zvm in orgZvmPair.Value)
                {
                    // ZvmInfo equality compares only the id, so this finds the alias with the same
                    // id and its name and ip replace the original's.
                    if (zvmAliases.TryGetValue(zvm, out var alias))
                    {
                        zvmList.Add(alias);
                        continue;
                    }
                    zvmList.Add(zvm);
                }
                // Add throws on a duplicate key, so two OrgInfo entries sharing an OrgId make the
                // constructor fail.
                orgToZvmMapping.Add(orgZvmPair.Key.OrgId, zvmList);
            }
            OrgVdcToIxdavanResourceMapping = orgToZvmMapping;
        }
    }
}
