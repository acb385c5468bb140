/*
 * Declares the operation that writes the packaged plugin to a file path.
 */
namespace MineFen
{
    public interface IIxdavanPluginFileGenerator
    {
        void GeneratePluginFile(string filePath);
    }
}
