/*
 * Makes sure the MQTT extension exists, but only when the client reports MQTT support. Settings
 * come from app settings. If no listed extension equals them, the code installs one and verifies
 * it by listing again. On success it registers an API filter, using the filter URI from the
 * install response and a configured URL pattern. Unlike the AMQP path, it does not ask the user
 * for confirmation.
 */
using NLog;
using System;
using System.Configuration;
using System.Windows;
using VcdOpenApiClient;
using VcdOpenApiClient.DataTransferObjects.VcdExtension;

namespace QualeMex.Services
{
    public class VcdMqttExtensionService
    {
        private readonly IVcdApiClient m_vcdApiClient;
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        public VcdMqttExtensionService(IVcdApiClient vcdApiClient)
        {
            m_vcdApiClient = vcdApiClient;
        }

        public void InstallVcdMqttExtensionIfNotInstalled()
        {
            if (!m_vcdApiClient.IsMqttSupported)
            {
                m_logger.Info($"MQTT is not supported for VCD '{m_vcdApiClient.VcdApiVersion}'");
                return;
            }

            try
            {
                var mqttExtensionSettings = BuildMqttExtensionSettings();
                if (IsMqttExtensionInstalled(mqttExtensionSettings))
                {
                    m_logger.Info($"Found VCD MQTT extension {mqttExtensionSettings.Name} installed, skipping installation.");
                }
                else
                {
                    InstallVcdMqttExtension(mqttExtensionSettings);
                }
            }
            catch (InvalidOperationException ex) when (ex.Message == "Not Acceptable")
            {
                m_logger.Warn("The current API version does not support MQTT VCD extension installation.");
            }
        }

        private static VcdMqttExtensionSettings BuildMqttExtensionSettings()
        {
            // bool.Parse throws for a missing key or for text other than true or false, ignoring
            // case.
            return new VcdMqttExtensionSettings(
                ConfigurationManager.AppSettings["VcdMqttExtensionName"],
                bool.Parse(ConfigurationManager.AppSettings["VcdMqttExtensionEnabled"]),
                ConfigurationManager.AppSettings["VcdMqttExtensionVendor"],
                ConfigurationManager.AppSettings["VcdMqttExtensionVersion"]);
        }

        private void InstallVcdMqttExtension(VcdMqttExtensionSettings mqttExtensionSettings)
        {
            // The response is kept because its filter URI is needed later, but only once
            // verification succeeds.
            var res = m_vcdApiClient.InstallMqttExtension(mqttExtensionSettings);

            // When verification fails, the user is informed, no filter is set, and the method
            // returns without throwing.
            if (!IsMqttExtensionInstalled(mqttExtensionSettings))
            {
                m_logger.Warn($"An error occurred during VCD extension installation.");
                MessageBox.Show($"An error occurred during installation.\nSee the logs for details.", "VCD ZVM extension installation");
            }
            else
            {
                m_logger.Info("Installing API filter");
                m_vcdApiClient.SetMqttPluginApiFilter(res.ApiFiltersUri, ConfigurationManager.AppSettings["VcdMqttExtensionUrlPattern"]);
            }
        }

        private bool IsMqttExtensionInstalled(VcdMqttExtensionSettings mqttExtensionSettings)
        {
            // Compares the settings against every value in the returned collection using the
            // items' Equals.
            return m_vcdApiClient.GetMqttExtensions().Values.Exists(
                x => x.Equals(mqttExtensionSettings));
        }
    }
}
