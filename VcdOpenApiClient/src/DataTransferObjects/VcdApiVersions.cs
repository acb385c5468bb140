/*
 * XML shapes for the server's supported versions list, which GetApiVersions deserializes; each
 * VersionInfo element holds a version string such as "36.0" and a login URL.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VcdOpenApiClient.DataTransferObjects;

[XmlType(Namespace = "http://www.vmware.com/vcloud/versions")]
public class VcdApiVersions
{
    public string? Version { get; set; }
    public string? LoginUrl { get; set; }
}

[XmlRoot("SupportedVersions", Namespace = "http://www.vmware.com/vcloud/versions", IsNullable = false)]
[XmlType(Namespace = "http://www.vmware.com/vcloud/versions")]
public class VcdSupportedVersionsType
{
    [XmlElement("VersionInfo")]
    public List<VcdApiVersions>? VersionInfo { get; set; }
}
