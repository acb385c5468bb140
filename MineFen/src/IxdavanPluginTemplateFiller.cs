/*
 * Builds the plugin output folder from the template folder. It writes bundle.js with the
 * org-to-ZVM mapping and API version substituted in, and copies the manifest, translations and
 * icon unchanged. The public steps return this instance so they can be chained, and each creates
 * the output folder first. CopyOtherPluginRelatedFiles throws if its targets already exist, so the
 * output folder has to be cleared before a repeated run.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VcdOpenApiClient.DataTransferObjects;
using MineFen.DTO;

namespace MineFen
{
    public class IxdavanPluginTemplateFiller
    {
        /// <summary>
        /// Exact placeholder text expected in the template bundle.js. An empty mapping serializes
        /// to this same text, so the filled bundle then looks unchanged.
        /// </summary>
        private const string _mappingToReplace = "{OrgToZvmMap:{}}";
        /// <summary>
        /// Placeholder token for the API version; String.Replace swaps every occurrence in
        /// bundle.js, including any inside longer identifiers.
        /// </summary>
        private const string _vcd_api_version = "vcd_api_version";

        private OrgVdcToIxdavanResourcesMapping m_orgVdcToIxdavanResourcesMapping;

        public IxdavanPluginTemplateFiller(OrgVdcToIxdavanResourcesMapping orgVdcToIxdavanResourcesMapping)
        {
            m_orgVdcToIxdavanResourcesMapping = orgVdcToIxdavanResourcesMapping;
        }

        private static string PluginFolder
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, IxdavanPluginConsts.PluginResourcesFolder);
            }
        }

        private static string PluginTemplateFolder
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, IxdavanPluginConsts.PluginTemplateResourcesFolder);
            }
        }


        public IxdavanPluginTemplateFiller FillPluginMethadataFile()
        {
            CreatePluginFolderIfNotExist();
            SetPluginOrgToZvmMapping(m_orgVdcToIxdavanResourcesMapping);
            return this;
        }

        public IxdavanPluginTemplateFiller FillPluginNameFile()
        {
            CreatePluginFolderIfNotExist();
            return this;
        }

        public IxdavanPluginTemplateFiller CopyOtherPluginRelatedFiles()
        {
            CreatePluginFolderIfNotExist();

            // File.Copy without the overwrite flag throws IOException when the target exists.
            File.Copy(PluginTemplateFolder + "/manifest.json", PluginFolder + "/manifest.json");
            File.Copy(PluginTemplateFolder + "/i18n.json", PluginFolder + "/i18n.json");

            // The assets subfolder must exist before the icon is copied into it; CreateDirectory
            // does nothing if it is already there.
            Directory.CreateDirectory(PluginFolder + "/assets");
            File.Copy(PluginTemplateFolder + "/assets/host-icon.svg", PluginFolder + "/assets/host-icon.svg");

            return this;
        }

        public void ClearPluginFolderLeniently()
        {
            try
            {
                // Recursive delete removes all generated output; a missing folder counts as
                // already cleared, while other errors still propagate.
                Directory.Delete(PluginFolder, true);
            }
            catch (DirectoryNotFoundException) { }
        }

        private void CreatePluginFolderIfNotExist()
        {
            if (!Directory.Exists(PluginFolder))
            {
                Directory.CreateDirectory(PluginFolder);
            }
        }

        private void SetPluginOrgToZvmMapping(OrgVdcToIxdavanResourcesMapping orgVdcToIxdavanResourcesMapping)
        {
            var orgVdcToIxdavanMappingStr = GetOrgVdcToIxdavanMappingJson(orgVdcToIxdavanResourcesMapping);

            // The template is always read rather than the output, so repeated calls start from
            // unfilled placeholders.
            var bundleJsContent = File.ReadAllText(PluginTemplateFolder + "/bundle.js")
                .Replace(_mappingToReplace, orgVdcToIxdavanMappingStr)
                .Replace(_vcd_api_version, orgVdcToIxdavanResourcesMapping.VcdApiVersion);

            File.WriteAllText(PluginFolder + "/bundle.js", bundleJsContent);
        }

        /// <summary>
        /// Strips quotes from the property names so the JSON becomes a JavaScript object literal,
        /// e.g. {"OrgToZvmMap":{"o1":[{"name":"z","id":"…","ip":"…"}]}} becomes
        /// {OrgToZvmMap:{"o1":[{name:"z",id:"…",ip:"…"}]}}; org id keys stay quoted.
        /// </summary>
        private string GetOrgVdcToIxdavanMappingJson(OrgVdcToIxdavanResourcesMapping orgVdcToIxdavanResourcesMapping)
        {
            return JsonConvert.SerializeObject(orgVdcToIxdavanResourcesMapping)
            .Replace("\"OrgToZvmMap\"", "OrgToZvmMap")
            .Replace("\"name\"", "name")
            .Replace("\"id\"", "id")
            .Replace("\"ip\"", "ip");
        }

        /// <summary>
        /// Static, so it needs no mapping; the six manifest fields go to UiPluginMetadata with
        /// three true flags, and a missing key makes the read throw.
        /// </summary>
        public static UiPluginMetadata ReadPluginManifest()
        {
            var manifestJObject = JObject.Parse(File.ReadAllText(PluginTemplateFolder + "/manifest.json"));

            return new UiPluginMetadata(
                    manifestJObject["name"]!.Value<string>()!,
                    manifestJObject["vendor"]!.Value<string>()!,
                    manifestJObject["description"]!.Value<string>()!,
                    manifestJObject["version"]!.Value<string>()!,
                    manifestJObject["license"]!.Value<string>()!,
                    manifestJObject["link"]!.Value<string>()!,
                    true, true, true);
        }
    }
}
