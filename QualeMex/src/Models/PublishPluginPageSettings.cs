/*
 * Holds the host and user name for the plugin publishing page, plus a hint's visibility, and
 * raises a change notification on every property set so bound views refresh. The three notifying
 * properties are read and written as JSON under fixed names, while Password is excluded from JSON
 * and raises no notification.
 */
using System.Windows;
using Caliburn.Micro;
using Newtonsoft.Json;
using VcdOpenApiClient.Authentication;

namespace QualeMex.Models
{
    public class PublishPluginPageSettings : PropertyChangedBase
    {
        private string m_vcdIp;
        private string m_username;
        private Visibility m_hintVisibility;

        /// <summary>
        /// Copies the host and user name from the connection settings, notifying for each, and does
        /// not copy the password.
        /// </summary>
        public void UpdateData(VcdOpenApiConnectionSettings vcdOpenApiConnectionSettings)
        {
            VcdIp = vcdOpenApiConnectionSettings.Host;
            Username = vcdOpenApiConnectionSettings.UserName;
        }

        [JsonProperty("VcdIp")]
        public string VcdIp
        {
            get => m_vcdIp;
            set
            {
                m_vcdIp = value;
                NotifyOfPropertyChange(nameof(VcdIp));
            }
        }

        [JsonProperty("Username")]
        public string Username
        {
            get => m_username;
            set
            {
                m_username = value;
                NotifyOfPropertyChange(nameof(Username));
            }
        }

        [JsonProperty("HintVisibility")]
        public Visibility HintVisibility
        {
            get => m_hintVisibility;
            set
            {
                m_hintVisibility = value;
                NotifyOfPropertyChange(nameof(HintVisibility));
            }
        }

        [JsonIgnore] public string Password { get; set; }
    }
}
