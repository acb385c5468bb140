/*
 * Builds the map from VCD organisations to their ZVM sites once, at construction, by querying ZCM
 * for every ZORG and its VCD resources, then applies saved alias and address overrides to the
 * models. Valid sites become ZvmModel entries grouped by organisation, invalid sites are gathered
 * by organisation name and reported in a message box, and an outdated ZCM version throws. Defaults
 * are captured from the freshly built models before the overrides are applied, and saving writes
 * only the fields that differ from those defaults. Callers read the map either as flat models or
 * as an org-to-ZvmInfo mapping.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Windows;
using ZcmApiClient;
using ZcmApiClient.DataTransferObjects;
using MineFen;
using MineFen.DTO;
using QualeMex.Extensions;
using QualeMex.Models;
using QualeMex.Services.Persistance;

namespace QualeMex.Services
{
    internal class ZvmDataLoadingService
    {
        private readonly VcdOrgsToZvmResourcesMapModel _vcdOrgsToZvmResourcesMapModel;
        private IPersistanceSettingsService _persistanceSettingsService;
        private IZcmApiClient m_zcmApiClient;
        /// <summary>
        /// Holds the alias and address each ZVM had before saved overrides were applied; on save,
        /// fields still equal to these are stripped.
        /// </summary>
        private Dictionary<Guid, ZvmPersistanceSettings> _defaultPersistanceSettings;

        public ZvmDataLoadingService(IZcmApiClient zcmApiClient, IPersistanceSettingsService persistanceSettingsService)
        {
            m_zcmApiClient = zcmApiClient;
            _persistanceSettingsService = persistanceSettingsService;
            // Runs every ZCM query, so the constructor may show message boxes or throw
            // NotSupportedException.
            _vcdOrgsToZvmResourcesMapModel = FillUpZvmData();
        }

        private VcdOrgsToZvmResourcesMapModel FillUpZvmData()
        {
            IReadOnlyDictionary<VcdOrgModel, List<ZvmModel>> vcdOrgs = FillUpVcdOrgsToZvmResourcesMapModel();
            // The list holds the same model instances as the org lists, so setting Alias or Ip
            // below also changes what the map model exposes.
            List<ZvmModel> resources = vcdOrgs.SelectMany(x => x.Value).ToList();

            void SetZvmAliasAndIp(IEnumerable<ZvmModel> zvmModels,
                IReadOnlyDictionary<Guid, ZvmPersistanceSettings> zvmPersistanceSettings)
            {
                foreach (ZvmModel zvmModel in zvmModels)
                {
                    if (zvmPersistanceSettings.TryGetValue(zvmModel.ZvmId, out var zvmPersistableSetting))
                    {
                        // A null or empty saved field keeps the site name and host-derived address
                        // set at build time.
                        if (!string.IsNullOrEmpty(zvmPersistableSetting.ZvmAlias))
                        {
                            zvmModel.Alias = zvmPersistableSetting.ZvmAlias;
                        }
                        if (!string.IsNullOrEmpty(zvmPersistableSetting.ZvmIp))
                        {
                            zvmModel.Ip = zvmPersistableSetting.ZvmIp;
                        }
                    }
                }
            }

            // This must run before SetZvmAliasAndIp. Taken afterwards, the defaults would equal
            // the saved overrides, and the next save would null those fields and drop them from
            // the file.
            _defaultPersistanceSettings = GetZvmPersistanceSettings(resources);
            IReadOnlyDictionary<Guid, ZvmPersistanceSettings> zvmPersistableSettings =
                _persistanceSettingsService.LoadZvmSettings();

            SetZvmAliasAndIp(resources, zvmPersistableSettings);

            return new VcdOrgsToZvmResourcesMapModel(vcdOrgs);
        }

        public IReadOnlyCollection<ZvmModel> GetZvmModels()
        {
            return _vcdOrgsToZvmResourcesMapModel.GetZvmResources();
        }

        public OrgVdcToIxdavanResourcesMapping GetOrgVdcToIxdavanResourcesMapping(
            HashSet<ZvmInfo> zvmAliases)
        {
            // Each organisation becomes an OrgInfo through VcdOrgModel's implicit conversion and
            // each ZVM becomes a ZvmInfo by cast; zvmAliases is passed through unchanged.
            return new OrgVdcToIxdavanResourcesMapping(
                _vcdOrgsToZvmResourcesMapModel.GetAllMapping()
                    .ToDictionary(org => (OrgInfo)org.Key,
                        zvms => zvms.Value.Select(x => (ZvmInfo)x)), zvmAliases);
        }

        public void SaveZvmPersistanceSettings(IEnumerable<ZvmModel> zvmModels)
        {
            var zvmSettings = GetZvmPersistanceSettings(zvmModels);
            // Example: a ZVM whose alias was changed to Prod but whose address was untouched is
            // saved with alias Prod and a null address, so on the next load it again takes its
            // address from the ZCM cloud site.
            RemoveDefaultSettings(zvmSettings, _defaultPersistanceSettings);
            // ZVMs not in zvmModels are left out, and because the file is rewritten, any earlier
            // overrides they had are dropped.
            _persistanceSettingsService.SaveZvmSettings(zvmSettings);
        }

        private Dictionary<Guid, ZvmPersistanceSettings> GetZvmPersistanceSettings(IEnumerable<ZvmModel> zvmModels)
        {
            // Empty ids are skipped, and Distinct removes models that ZvmModel's equality treats
            // as equal. ToDictionary throws if two remaining models share an id.
            return zvmModels
                .Where(model => model.ZvmId != Guid.Empty)
                .Distinct()
                .ToDictionary(model => model.ZvmId,
                    model => new ZvmPersistanceSettings(model.Alias, model.Ip));
        }

        private static void RemoveDefaultSettings(Dictionary<Guid, ZvmPersistanceSettings> zvmSettings,
            Dictionary<Guid, ZvmPersistanceSettings> defaultZvmSettings)
        {
            foreach (KeyValuePair<Guid, ZvmPersistanceSettings> settings in zvmSettings)
            {
                var zvmId = settings.Key;
                var persistableSettings = settings.Value;
                // Ids absent from the defaults, which belong to ZVMs not loaded at construction,
                // keep both fields.
                if (defaultZvmSettings.TryGetValue(zvmId, out var defaultPersistableSettings))
                {
                    // string.Equals also compares a null alias or address.
                    if (string.Equals(persistableSettings.ZvmAlias, defaultPersistableSettings.ZvmAlias))
                    {
                        persistableSettings.ZvmAlias = null;
                    }

                    if (string.Equals(persistableSettings.ZvmIp, defaultPersistableSettings.ZvmIp))
                    {
                        persistableSettings.ZvmIp = null;
                    }
                }
            }
        }

        private IReadOnlyDictionary<VcdOrgModel, List<ZvmModel>> FillUpVcdOrgsToZvmResourcesMapModel()
        {
            var allZorgs = m_zcmApiClient.GetAllZorgs();
            var result = new Dictionary<VcdOrgModel, List<ZvmModel>>(allZorgs.Count);

            if (allZorgs.Count == 0)
            {
                // With no ZORGs the map stays empty and no site query runs.
                MessageBox.Show("Cannot find ZORGs for plugin generation.");
                return result;
            }

            var invalidOrgZvms = new Dictionary<string, IReadOnlyCollection<string>>(allZorgs.Count);
            foreach (ZorgApi zorg in allZorgs)
            {
                // Only VCD resources are considered, and this lazy sequence is enumerated again by
                // each check below.
                IEnumerable<ResourceApi> sites = m_zcmApiClient.GetAllZorgResources(zorg.ZorgIdentifier)
                    .Where(x => x.IsVcd);
                // Any outdated site aborts the whole load with NotSupportedException, discarding
                // the ZORGs already processed.
                ValidateZcmVersion(sites);

                if (TryGetValidSites(sites, out IDictionary<VcdOrgModel, List<ZvmModel>> orgZvms))
                {
                    foreach (KeyValuePair<VcdOrgModel, List<ZvmModel>> org in orgZvms)
                    {
                        // The same organisation, equal by OrgId, may come from several ZORGs, and
                        // its lists are joined. Example: ZORG A gives org X with site S1 and ZORG
                        // B gives X with S2, so X maps to [S1, S2].
                        if (!result.TryAdd(org.Key, org.Value))
                        {
                            result[org.Key].AddRange(org.Value);
                        }
                    }
                }

                // Runs whether or not valid sites were found, so one ZORG can add to both results.
                if (TryGetInvalidSites(sites, out KeyValuePair<string, IReadOnlyCollection<string>> invalidOrg))
                {
                    // Two ZORGs can report invalid sites under the same organisation name, so
                    // their site names are merged.
                    if (!invalidOrgZvms.TryAdd(invalidOrg.Key, invalidOrg.Value))
                    {
                        invalidOrgZvms[invalidOrg.Key] = invalidOrgZvms[invalidOrg.Key].Concat(invalidOrg.Value).ToArray();
                    }
                }
            }

            if (!result.Any())
            {
                // Shown only after every ZORG was checked, and alongside the invalid-sites message
                // when both apply.
                MessageBox.Show("Cannot find sites for plugin generation.");
            }

            if (invalidOrgZvms.Any())
            {
                ShowInvalidSitesError(invalidOrgZvms);
            }

            return result;
        }

        private void ValidateZcmVersion(IEnumerable<ResourceApi> sites)
        {
            if (sites.Any(x => x.IsZcmVersionOutdated))
            {
                throw new NotSupportedException("Unsupported ZCM version. Make sure you are using the latest version.");
            }
        }

        private static void ShowInvalidSitesError(Dictionary<string, IReadOnlyCollection<string>> invalidOrgZvms)
        {
            var unknownSitesMessage =
                new StringBuilder(
                    "Cannot generate plugin for the following sites (please, check ZVM availability at): [");

            // Example: org Org1 with sites A and B adds a new line reading "Org1 (A, B); " before
            // the closing bracket.
            foreach (var (orgName, zvms) in invalidOrgZvms)
            {
                unknownSitesMessage.Append("\n");
                unknownSitesMessage.Append($"{orgName} (");
                unknownSitesMessage.Append(string.Join(", ", zvms));
                unknownSitesMessage.Append("); ");
            }

            unknownSitesMessage.Append("]");
            MessageBox.Show(unknownSitesMessage.ToString(), "Sites validation result");
        }

        private bool TryGetValidSites(IEnumerable<ResourceApi> sites,
            out IDictionary<VcdOrgModel, List<ZvmModel>> orgZvms)
        {
            orgZvms = new Dictionary<VcdOrgModel, List<ZvmModel>>();
            // Materialised so the filter runs once for both the loop and the final Any.
            var validSites = sites.Where(x => x.IsValidSite).ToList();

            foreach (ResourceApi resourceApi in validSites)
            {
                ZvmModel zvmModel = ConvertToResourceModel(resourceApi);
                var orgModel = new VcdOrgModel
                    { OrgName = resourceApi.OwnerVcdOrgName, OrgId = resourceApi.OrgId };
                // Sites of the same organisation, matched by OrgId, share one list.
                if (!orgZvms.TryAdd(orgModel, new List<ZvmModel> { zvmModel }))
                {
                    orgZvms[orgModel].Add(zvmModel);
                }
            }

            return validSites.Any();
        }

        private bool TryGetInvalidSites(IEnumerable<ResourceApi> sites,
            out KeyValuePair<string, IReadOnlyCollection<string>> orgZvms)
        {
            // The organisation name is taken from the first invalid site. An invalid site names
            // none (a name without an id fails ValidateZcmVersion first), so it is empty.
            var invalidSite = sites.FirstOrDefault(x => !x.IsValidSite);
            orgZvms = default;
            if (invalidSite != null)
            {
                // Every invalid site of the ZORG is listed under that one name.
                var invalidZvmArray = sites.Where(x => !x.IsValidSite).Select(s => s.CloudSiteName).ToArray();
                orgZvms =
                    new KeyValuePair<string, IReadOnlyCollection<string>>(invalidSite.OwnerVcdOrgName ?? string.Empty,
                        invalidZvmArray);
                return true;
            }

            return false;
        }

        private ZvmModel ConvertToResourceModel(ResourceApi resourceApi)
        {
            // Fetches the site's host details; UpdateCloudSiteInformation changes this object
            // before HostName is read.
            CloudSitesApi cloudSite = m_zcmApiClient.GetCloudSite(resourceApi.SiteIdentifier.ToString());
            UpdateCloudSiteInformation(cloudSite);
            // Alias starts as the site name and Ip as the adjusted host, and saved overrides may
            // replace both later.
            return new ZvmModel
            {
                ZvmName = resourceApi.CloudSiteName, ZvmId = resourceApi.SiteIdentifier, Ip = cloudSite.HostName,
                Alias = resourceApi.CloudSiteName
            };
        }

        private void UpdateCloudSiteInformation(CloudSitesApi cloudSite)
        {
            string defaultPort = ":" + ConfigurationManager.AppSettings["ZsspDefaultPort"];

            if (!string.IsNullOrEmpty(cloudSite.ExternalHostName))
            {
                cloudSite.HostName = cloudSite.ExternalHostName;
            }

            // Windows sites get the configured port appended after any external-name swap.
            // Example: external name ext1 on Windows with ZsspDefaultPort 4443 gives ext1:4443,
            // while on another OS the host stays ext1.
            if (cloudSite.OsType == OsType.Windows)
            {
                cloudSite.HostName += defaultPort;
            }
        }
    }
}
