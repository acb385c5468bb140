/*
 * Folder names, relative to the application base directory, for plugin output and templates.
 */
namespace MineFen
{
    public class IxdavanPluginConsts
    {
        public const string PluginResourcesFolder = "ixdavan-plugin";
        public const string PluginTemplateResourcesFolder = "ixdavan-plugin-template";
    }
}
