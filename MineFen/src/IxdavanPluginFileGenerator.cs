/*
 * Zips the plugin output folder under the application base directory into one archive saved at the
 * given path. Subdirectories are walked recursively, so each file keeps its relative folder inside
 * the archive.
 */
using Ionic.Zip;

namespace MineFen
{
    public class IxdavanPluginFileGenerator : IIxdavanPluginFileGenerator
    {
        public void GeneratePluginFile(string filePath)
        {
            try
            {
                using var pluginFile = new ZipFile();
                AddDirectoryToArchive(pluginFile, GetPluginFolder());
                pluginFile.Save(filePath);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing plugin folder or an unwritable target path,
                // surfaces as this exception with the original kept as its inner exception.
                throw new Exception("Failed to create plugin package", ex);
            }
        }

        /// <summary>
        /// subDirectoryPath is relative to rootDirectoryPath and is reused as the folder name
        /// inside the archive; the empty default places files at the archive root.
        /// </summary>
        private static void AddDirectoryToArchive(ZipFile zipFile, string rootDirectoryPath, string subDirectoryPath = "")
        {
            var currDir = new DirectoryInfo(Path.Combine(rootDirectoryPath, subDirectoryPath));

            // for each subdirectory, add the directory to the Zipfile
            foreach (DirectoryInfo subDir in currDir.GetDirectories())
            {
                AddDirectoryToArchive(zipFile, rootDirectoryPath, Path.Combine(subDirectoryPath, subDir.Name));
            }

            //add all files from current directory to Zipfile
            foreach (FileInfo currFile in currDir.GetFiles())
            {
                zipFile.AddFile(currFile.FullName, subDirectoryPath);
            }
        }

        private static string GetPluginFolder()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, IxdavanPluginConsts.PluginResourcesFolder);
        }
    }
}
