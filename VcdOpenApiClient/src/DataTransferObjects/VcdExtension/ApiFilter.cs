/*
 * XML body that SetMqttPluginApiFilter posts, holding one UrlPattern element in the extension
 * namespace.
 */
using System.Xml.Serialization;

namespace VcdOpenApiClient.DataTransferObjects.VcdExtension;

[XmlRoot(ElementName = "ApiFilter", Namespace = "http://www.vmware.com/vcloud/extension/v1.5")]
public class ApiFilter
{
    [XmlElement(ElementName = "UrlPattern", Namespace = "http://www.vmware.com/vcloud/extension/v1.5")]
    public string? UrlPattern { get; set; }
}
