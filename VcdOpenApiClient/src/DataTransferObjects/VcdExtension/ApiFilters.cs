/*
 * Maps an ApiFilters root element to a single ApiFilter child in the same extension namespace.
 */
using System.Xml.Serialization;

namespace VcdOpenApiClient.DataTransferObjects.VcdExtension;

[XmlRoot(ElementName = "ApiFilters", Namespace = "http://www.vmware.com/vcloud/extension/v1.5")]
public class ApiFilters
{
    [XmlElement(ElementName = "ApiFilter", Namespace = "http://www.vmware.com/vcloud/extension/v1.5")]
    public ApiFilter? ApiFilter { get; set; }
}
