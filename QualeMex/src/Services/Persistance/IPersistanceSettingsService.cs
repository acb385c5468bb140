using System;
using System.Collections.Generic;

namespace QualeMex.Services.Persistance
{
    /// <summary>
    /// Loads and saves the user's ZVM aliases and addresses, keyed by ZVM id.
    /// </summary>
    public interface IPersistanceSettingsService
    {
        IReadOnlyDictionary<Guid, ZvmPersistanceSettings> LoadZvmSettings();
        void SaveZvmSettings(IReadOnlyDictionary<Guid, ZvmPersistanceSettings> zvmPersistanceSettings);
    }
}
