/*
 * XML shapes for registering a service extension and for reading the service records that a query
 * returns. Service is the document that describes an extension, with one element per field in the
 * extension namespace, and VcdAmqpExtensionSettings converts to it implicitly. AdminServiceRecord
 * keeps every value as a string attribute. QueryResultRecords collects those records from a query
 * result in the v1.5 namespace.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VcdOpenApiClient.DataTransferObjects.VcdExtension
{
    [XmlRoot(ElementName = "Service", Namespace = "http://www.vmware.com/vcloud/extension/v1.5")]
    public class Service
    {
        /// <summary>
        /// Service elements use the extension namespace, while the record classes below use the
        /// plain v1.5 namespace. XmlSerializer ignores elements whose namespace does not match on
        /// read.
        /// </summary>
        [XmlElement(ElementName = "Namespace", Namespace = "http://www.vmware.com/vcloud/extension/v1.5")]
        public string Namespace { get; set; }

        [XmlElement(ElementName = "Enabled", Namespace = "http://www.vmware.com/vcloud/extension/v1.5")]
        public bool Enabled { get; set; }

        [XmlElement(ElementName = "RoutingKey", Namespace = "http://www.vmware.com/vcloud/extension/v1.5")]
        public string RoutingKey { get; set; }

        [XmlElement(ElementName = "Exchange", Namespace = "http://www.vmware.com/vcloud/extension/v1.5")]
        public string Exchange { get; set; }

        /// <summary>
        /// XmlElement on an array writes each item as its own sibling ApiFilters element, with no
        /// wrapping element.
        /// </summary>
        [XmlElement(ElementName = "ApiFilters", Namespace = "http://www.vmware.com/vcloud/extension/v1.5")]
        public ApiFilters[] ApiFilters { get; set; }

        [XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }

        /// <summary>
        /// An attribute in the xmlns namespace is written as an xmlns:vmext namespace declaration.
        /// </summary>
        [XmlAttribute(AttributeName = "vmext", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Vmext { get; set; }

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
    }

    [XmlRoot(ElementName = "AdminServiceRecord", Namespace = "http://www.vmware.com/vcloud/v1.5")]
    public class AdminServiceRecord
    {
        /// <summary>
        /// Kept as text such as "true", unlike Service.Enabled, which is a bool.
        /// </summary>
        [XmlAttribute(AttributeName = "enabled")]
        public string Enabled { get; set; }

        [XmlAttribute(AttributeName = "exchange")]
        public string Exchange { get; set; }

        [XmlAttribute(AttributeName = "isAuthorizationEnabled")]
        public string IsAuthorizationEnabled { get; set; }

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "namespace")]
        public string Namespace { get; set; }

        [XmlAttribute(AttributeName = "priority")]
        public string Priority { get; set; }

        [XmlAttribute(AttributeName = "routingKey")]
        public string RoutingKey { get; set; }

        [XmlAttribute(AttributeName = "href")]
        public string Href { get; set; }
    }

    [XmlRoot(ElementName = "QueryResultRecords", Namespace = "http://www.vmware.com/vcloud/v1.5")]
    public class QueryResultRecords
    {
        /// <summary>
        /// Each AdminServiceRecord child element becomes one item in this list.
        /// </summary>
        [XmlElement(ElementName = "AdminServiceRecord", Namespace = "http://www.vmware.com/vcloud/v1.5")]
        public List<AdminServiceRecord> AdminServiceRecords { get; set; }
    }
}
