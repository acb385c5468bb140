/*
 * Pairs the path of a generated plugin package with its manifest metadata. Both properties can be
 * changed after construction.
 */
using VcdOpenApiClient.DataTransferObjects;

namespace QualeMex.Services
{
    internal class IxdavanPluginFile
    {
        public IxdavanPluginFile(string filePath, UiPluginMetadata pluginMetadata)
        {
            FilePath = filePath;
            PluginMetadata = pluginMetadata;
        }

        public string FilePath { get; set; }
        public UiPluginMetadata PluginMetadata { get; set; }
    }
}
