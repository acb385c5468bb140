/*
 * Stores the per-ZVM alias and address overrides, keyed by id, as JSON text in a file at a
 * relative path, so the path resolves against the process's working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace QualeMex.Services.Persistance
{
    internal class PersistanceSettingsService : IPersistanceSettingsService
    {
        private const string c_zvmPersistentSettingsFileName = "ZvmSettings.xml";

        public IReadOnlyDictionary<Guid, ZvmPersistanceSettings> LoadZvmSettings()
        {
            if (!File.Exists(c_zvmPersistentSettingsFileName))
            {
                // No file yet means no overrides, so an empty dictionary is returned.
                return new Dictionary<Guid, ZvmPersistanceSettings>();
            }

            string settings = File.ReadAllText(c_zvmPersistentSettingsFileName);
            return JsonConvert.DeserializeObject<IReadOnlyDictionary<Guid, ZvmPersistanceSettings>>(settings);
        }

        public void SaveZvmSettings(IReadOnlyDictionary<Guid, ZvmPersistanceSettings> zvmPersistanceSettings)
        {
            string persistantSettingsString = JsonConvert.SerializeObject(zvmPersistanceSettings);
            // Replaces the whole file, so only the entries passed here survive.
            File.WriteAllText(c_zvmPersistentSettingsFileName, persistantSettingsString);
        }
    }
}
