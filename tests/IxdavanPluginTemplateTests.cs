using System.IO.Compression;
using MineFen;
using MineFen.DTO;
using Newtonsoft.Json.Linq;
using VcdOpenApiClient.DataTransferObjects;
using Xunit;

namespace QualeMex.Tests;

/// <summary>
/// Fills and zips the plugin template in the order the program's plugin file saver runs the steps.
/// </summary>
public class IxdavanPluginTemplateTests
{
    private static readonly string PluginFolder = Path.Combine(AppContext.BaseDirectory, IxdavanPluginConsts.PluginResourcesFolder);

    [Fact]
    public void GeneratesAZipWithTheMapAndTheVersionInTheBundle()
    {
        var east = new ZvmInfo("zvm-east", Guid.NewGuid(), "127.0.0.1:9669");
        var west = new ZvmInfo("zvm-west", Guid.NewGuid(), "127.0.0.1:9670");
        var mapping = new OrgVdcToIxdavanResourcesMapping(
            new Dictionary<OrgInfo, IEnumerable<ZvmInfo>>
            {
                [new OrgInfo { OrgName = "Org One", OrgId = "org-1" }] = new[] { east, west },
                [new OrgInfo { OrgName = "Org Two", OrgId = "org-2" }] = new[] { west },
            },
            new HashSet<ZvmInfo> { new("West DR", west.ZvmId, "dr.example:9669") })
        {
            VcdApiVersion = "36.0",
        };
        var zipPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.zip");
        var filler = new IxdavanPluginTemplateFiller(mapping);
        UiPluginMetadata metadata;
        try
        {
            filler.FillPluginMethadataFile().FillPluginNameFile().CopyOtherPluginRelatedFiles();
            metadata = IxdavanPluginTemplateFiller.ReadPluginManifest();
            new IxdavanPluginFileGenerator().GeneratePluginFile(zipPath);
        }
        finally
        {
            filler.ClearPluginFolderLeniently();
        }

        using var zip = ZipFile.OpenRead(zipPath);
        Assert.Equal(new[] { "assets/host-icon.svg", "bundle.js", "i18n.json", "manifest.json" },
            zip.Entries.Select(e => e.FullName.Replace('\\', '/')).Order());
        var bundle = new StreamReader(zip.GetEntry("bundle.js")!.Open()).ReadToEnd();
        Assert.Contains("{OrgToZvmMap:{\"org-1\":[" +
            $"{{name:\"zvm-east\",id:\"{east.ZvmId}\",ip:\"127.0.0.1:9669\"}},{{name:\"West DR\",id:\"{west.ZvmId}\",ip:\"dr.example:9669\"}}]," +
            $"\"org-2\":[{{name:\"West DR\",id:\"{west.ZvmId}\",ip:\"dr.example:9669\"}}]}}}}", bundle);
        Assert.Contains("\"36.0\"", bundle);
        Assert.DoesNotContain("vcd_api_version", bundle);

        var manifest = JObject.Parse(new StreamReader(zip.GetEntry("manifest.json")!.Open()).ReadToEnd());
        Assert.Equal(
            new[] { "name", "vendor", "description", "version", "license", "link" }.Select(key => (string?)manifest[key]),
            new[] { metadata.PluginName, metadata.Vendor, metadata.Description, metadata.Version, metadata.License, metadata.Link });
        Assert.Equal(UiPluginMetadata.IXDAVAN_VENDOR, metadata.Vendor);
        Assert.False(Directory.Exists(PluginFolder));
    }

    [Fact]
    public void GeneratingWithoutThePluginFolderFails()
    {
        new IxdavanPluginTemplateFiller(null!).ClearPluginFolderLeniently();

        var error = Assert.Throws<Exception>(() =>
            new IxdavanPluginFileGenerator().GeneratePluginFile(Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.zip")));
        Assert.Equal("Failed to create plugin package", error.Message);
    }
}
