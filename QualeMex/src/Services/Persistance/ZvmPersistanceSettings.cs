/*
 * Holds one ZVM's alias and address override; a null or empty member leaves the loaded value
 * unchanged.
 */
namespace QualeMex.Services.Persistance
{
    public class ZvmPersistanceSettings
    {
        public ZvmPersistanceSettings(string zvmAlias, string zvmIp)
        {
            ZvmAlias = zvmAlias;
            ZvmIp = zvmIp;
        }

        public string ZvmAlias { get; set; }
        public string ZvmIp { get; set; }
    }
}
