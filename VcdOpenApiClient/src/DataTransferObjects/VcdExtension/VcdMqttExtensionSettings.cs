/*
 * Immutable value object for one MQTT extension entry, with equality and hashing over all four
 * fields.
 */
namespace VcdOpenApiClient.DataTransferObjects.VcdExtension
{
    public class VcdMqttExtensionSettings
    {
        public VcdMqttExtensionSettings(string name, bool enabled, string vendor, string version)
        {
            Name = name;
            Enabled = enabled;
            Vendor = vendor;
            Version = version;
        }

        public string Name { get; }
        public bool Enabled { get; }
        public string Vendor { get; }
        public string Version { get; }

        public override bool Equals(object obj)
        {
            // A null argument, or an object of another type, compares unequal.
            var other = obj as VcdMqttExtensionSettings;
            if (other == null) return false;
            return other.Name == this.Name && other.Enabled == this.Enabled
                && other.Vendor == this.Vendor && other.Version == this.Version;
        }

        public override int GetHashCode()
        {
            // XORs the four field hashes, so equal objects hash alike. GetHashCode is called on
            // each string, so Name, Vendor and Version must be set before the object is hashed.
            return this.Name.GetHashCode()
                ^ this.Enabled.GetHashCode()
                ^ this.Vendor.GetHashCode()
                ^ this.Version.GetHashCode();
        }
    }
}
