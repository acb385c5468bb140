/*
 * Checks how OrgVdcToIxdavanResourcesMapping regroups each organisation's ZVMs under the
 * organisation id and swaps in aliases that share a ZVM id. It also checks that two organisations
 * carrying one id are refused.
 */
using MineFen;
using MineFen.DTO;
using Xunit;

namespace QualeMex.Tests;

public class OrgVdcToIxdavanResourcesMappingTests
{
    [Fact]
    public void KeysEachOrgsZvmsByOrgIdAndAppliesAliasesById()
    {
        var shared = new ZvmInfo("zvm-a", Guid.NewGuid(), "10.0.0.1");
        var other = new ZvmInfo("zvm-b", Guid.NewGuid(), "10.0.0.2");
        // The alias reuses the id of zvm-a with another name and address, so wherever zvm-a
        // appears, the alias replaces it and keeps its position.
        var alias = new ZvmInfo("Tenant A", shared.ZvmId, "a.example:9669");

        var mapping = new OrgVdcToIxdavanResourcesMapping(
            new Dictionary<OrgInfo, IEnumerable<ZvmInfo>>
            {
                [new OrgInfo { OrgName = "Org One", OrgId = "org-1" }] = new[] { shared, other },
                [new OrgInfo { OrgName = "Org Two", OrgId = "org-2" }] = new[] { shared },
            },
            new HashSet<ZvmInfo> { alias });

        // The keys are the OrgId values, not the organisation names.
        Assert.Equal(new[] { "org-1", "org-2" }, mapping.OrgVdcToIxdavanResourceMapping.Keys);
        var orgOne = mapping.OrgVdcToIxdavanResourceMapping["org-1"].ToList();
        Assert.Equal(new[] { "Tenant A", "zvm-b" }, orgOne.Select(z => z.ZvmName));
        Assert.Equal(new[] { "a.example:9669", "10.0.0.2" }, orgOne.Select(z => z.IpAddress));
        // Org Two lists only zvm-a, so its single entry must be the alias instance itself.
        Assert.Same(alias, mapping.OrgVdcToIxdavanResourceMapping["org-2"].Single());
    }

    [Fact]
    public void TwoOrgsWithTheSameIdAreRefused()
    {
        // Both entries carry org-1, so the constructor must throw ArgumentException.
        var zvms = new Dictionary<OrgInfo, IEnumerable<ZvmInfo>>
        {
            [new OrgInfo { OrgName = "A", OrgId = "org-1" }] = Array.Empty<ZvmInfo>(),
            [new OrgInfo { OrgName = "B", OrgId = "org-1" }] = Array.Empty<ZvmInfo>(),
        };

        Assert.Throws<ArgumentException>(() => new OrgVdcToIxdavanResourcesMapping(zvms, new HashSet<ZvmInfo>()));
    }
}
