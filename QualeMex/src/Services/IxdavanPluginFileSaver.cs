/*
 * Builds a plugin zip from a resource mapping. A template filler writes the metadata and name
 * files and copies the other files. The manifest is read back, and the generator packs everything
 * into a new zip under the application directory. The working folder is cleared whether or not a
 * step throws. DeleteFileLeniently lets callers remove the zip later without failing.
 */
using NLog;
using System;
using System.IO;
using Newtonsoft.Json;
using MineFen;
using VcdOpenApiClient.DataTransferObjects;

namespace QualeMex.Services
{
    internal class IxdavanPluginFileSaver
    {
        private readonly IxdavanPluginFileGenerator m_ixdavanPluginFileGenerator;
        private readonly string m_appDir = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        public IxdavanPluginFileSaver(IxdavanPluginFileGenerator ixdavanPluginFileGenerator)
        {
            m_ixdavanPluginFileGenerator = ixdavanPluginFileGenerator;
        }

        public (string, UiPluginMetadata) SavePluginFile(OrgVdcToIxdavanResourcesMapping orgVdcToIxdavanResourcesMapping)
        {
            // A new GUID per call keeps repeated saves from overwriting one another's package.
            var filePath = $"{m_appDir}/{Guid.NewGuid()}.zip";

            UiPluginMetadata pluginMetadata;

            var fileFiller = new IxdavanPluginTemplateFiller(orgVdcToIxdavanResourcesMapping);
            try
            {
                // The order matters: the manifest must be written before ReadPluginManifest reads
                // it, and all files must be in place before GeneratePluginFile packs them.
                fileFiller.FillPluginMethadataFile()
                    .FillPluginNameFile()
                    .CopyOtherPluginRelatedFiles();

                pluginMetadata = IxdavanPluginTemplateFiller.ReadPluginManifest();

                m_ixdavanPluginFileGenerator.GeneratePluginFile(filePath);
            }
            finally
            {
                // This runs on both success and failure. Any exception from the try still
                // propagates afterwards, so the tuple is only returned when every step succeeded.
                fileFiller.ClearPluginFolderLeniently();
            }

            return (filePath, pluginMetadata);
        }

        public void DeleteFileLeniently(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception e)
            {
                // Delete failures are only logged, and a path that does not exist is silently
                // skipped.
                m_logger.Error(e, $"Failed to delete file {path}");
            }
        }
    }
}
