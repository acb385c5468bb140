/*
 * Saves two independent settings objects as JSON files in the application's base directory, one
 * for the recovery-manager connection and one for the publish page. Each Update method replaces
 * its whole file with the serialized object. Each Load method returns null when its file does not
 * exist, so on a first run callers must cope with null.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using QualeMex.Models;
using ZcmApiClient.Resources;

namespace QualeMex.Services
{
    public class LoginDataService
    {
        readonly string _vcdSettingsFilePath = $"{AppDomain.CurrentDomain.BaseDirectory}/vcdSettings.json";
        readonly string _zcmSettingsFilePath = $"{AppDomain.CurrentDomain.BaseDirectory}/zcmSettings.json";

        public void UpdateZcmLoginData(ZcmApiConnectionSettings zcmApiConnectionSettings)
        {
            var json = JsonConvert.SerializeObject(zcmApiConnectionSettings);
            // WriteAllText creates the file or overwrites it entirely; nothing is merged with
            // earlier content.
            File.WriteAllText(_zcmSettingsFilePath, json);
        }

        public ZcmApiConnectionSettings LoadZcmLoginData()
        {
            if (File.Exists(_zcmSettingsFilePath))
            {
                // A file that exists but holds invalid JSON makes JsonConvert throw instead of
                // returning null.
                return JsonConvert.DeserializeObject<ZcmApiConnectionSettings>(File.ReadAllText(_zcmSettingsFilePath));
            }

            return null;
        }

        public PublishPluginPageSettings LoadPublishPluginPageData()
        {
            if (File.Exists(_vcdSettingsFilePath))
            {
                return JsonConvert.DeserializeObject<PublishPluginPageSettings>(File.ReadAllText(_vcdSettingsFilePath));
            }

            return null;
        }

        internal void UpdatePublishPluginPageData(PublishPluginPageSettings pageSettings)
        {
            var json = JsonConvert.SerializeObject(pageSettings);
            File.WriteAllText(_vcdSettingsFilePath, json);
        }
    }
}
