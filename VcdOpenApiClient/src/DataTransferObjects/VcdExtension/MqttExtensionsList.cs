/*
 * Read-only wrapper around a list of MQTT extension entries, holding the caller's list as given.
 */
using System.Collections.Generic;

namespace VcdOpenApiClient.DataTransferObjects.VcdExtension
{
    public class MqttExtensionsList
    {
        public MqttExtensionsList(List<VcdMqttExtensionSettings> values)
        {
            Values = values;
        }

        public List<VcdMqttExtensionSettings> Values { get; }
    }
}
