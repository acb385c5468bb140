/*
 * Keeps a set of ZVM models for each organisation, built from a dictionary given once at
 * construction. It hands out copies, either as per-organisation lists or as one flat collection of
 * every ZVM.
 */
using System.Collections.Generic;
using System.Linq;
using QualeMex.Extensions;

namespace QualeMex.Models
{
    internal class VcdOrgsToZvmResourcesMapModel
    {
        private IDictionary<VcdOrgModel, HashSet<ZvmModel>> _vcdOrgsToZvmResourcesMapping;

        public VcdOrgsToZvmResourcesMapModel(IReadOnlyDictionary<VcdOrgModel, List<ZvmModel>> vcdOrgs)
        {
            _vcdOrgsToZvmResourcesMapping = new Dictionary<VcdOrgModel, HashSet<ZvmModel>>();
            AddMappingValues(vcdOrgs);
        }

        public IDictionary<VcdOrgModel, List<ZvmModel>> GetAllMapping()
        {
            // The lists are copied from the sets, so a caller that changes these lists leaves the
            // stored sets unchanged.
            return _vcdOrgsToZvmResourcesMapping.ToDictionary(x => x.Key, y => y.Value.ToList());
        }

        public IReadOnlyCollection<ZvmModel> GetZvmResources()
        {
            // A ZVM listed under several organisations appears once, as ZvmModel equality decides,
            // and each call returns a new list.
            return new HashSet<ZvmModel>(_vcdOrgsToZvmResourcesMapping.SelectMany(x => x.Value)).ToList();
        }

        private void AddMappingValues(IReadOnlyDictionary<VcdOrgModel, List<ZvmModel>> vcdOrgs)
        {
            foreach (var (key, value) in vcdOrgs)
            {
                if (!_vcdOrgsToZvmResourcesMapping.ContainsKey(key))
                {
                    _vcdOrgsToZvmResourcesMapping[key] = value.ToHashSet();
                }

                _vcdOrgsToZvmResourcesMapping[key].AddRange(value);
            }
        }
    }
}
