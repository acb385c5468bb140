/*
 * Makes sure the portal has the AMQP extension that five app settings describe. The entry method
 * builds the settings and looks for an equal item among the extensions the client lists. Only when
 * none matches does it ask the user to confirm. After installing, it lists the extensions again to
 * verify and reports the outcome in a message box. Declining throws, which stops whatever flow
 * called it.
 */
using NLog;
using System;
using System.Configuration;
using System.Linq;
using System.Windows;
using VcdOpenApiClient;
using VcdOpenApiClient.DataTransferObjects.VcdExtension;

namespace QualeMex.Services
{
    internal class VcdAmqpExtensionService
    {
        readonly IVcdApiClient m_vcdApiClient;
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        public VcdAmqpExtensionService(IVcdApiClient vcdApiClient)
        {
            m_vcdApiClient = vcdApiClient;
        }

        internal void InstallVcdAmqpExtensionIfNotInstalled()
        {
            // ConfigurationManager returns null for a missing key, so any absent setting reaches
            // the constructor as null.
            var vCDExtensionSettings = new VcdAmqpExtensionSettings(
                ConfigurationManager.AppSettings["VcdAmqpExtensionName"],
                ConfigurationManager.AppSettings["VcdAmqpExtensionNamespace"],
                ConfigurationManager.AppSettings["VcdAmqpExtensionRoutingKey"],
                ConfigurationManager.AppSettings["VcdAmqpExtensionExchange"],
                ConfigurationManager.AppSettings["VcdAmqpExtensionUrlPattern"]);

            if (IsAmqpExtensionInstalled(vCDExtensionSettings))
            {
                m_logger.Info($"Found VCD AMQP extension {vCDExtensionSettings.Name} installed, skipping installation.");
            }
            else
            {
                InstallVcdAmqpExtension(vCDExtensionSettings);
            }
        }

        private bool IsAmqpExtensionInstalled(VcdAmqpExtensionSettings vCDExtensionSettings)
        {
            // Finding a match depends on VcdAmqpExtensionSettings.Equals accepting a listed item.
            // Anything that does not match counts as not installed and leads to the install
            // prompt.
            return m_vcdApiClient.GetAmqpExtensions().Any(x => vCDExtensionSettings.Equals(x));
        }

        private void InstallVcdAmqpExtension(VcdAmqpExtensionSettings vcdExtensionSettings)
        {
            string mbTitle = "VCD ZVM extension installation";
            if (MessageBox.Show("To use ZVM tenant portal you need to install VCD extension.\nInstall now?",
                mbTitle,
                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                m_logger.Info($"Installing VCD extension {vcdExtensionSettings.Name}.");
                // Success is not taken from this call. The following re-query of the extension
                // list alone decides which message is shown.
                m_vcdApiClient.InstallAmqpExtension(vcdExtensionSettings);
                if (IsAmqpExtensionInstalled(vcdExtensionSettings))
                {
                    m_logger.Info($"VCD extension {vcdExtensionSettings.Name} installed successfully");
                    MessageBox.Show("Installed successfully", mbTitle);
                }
                else
                {
                    // A failed verification only logs and informs the user and then returns
                    // normally, unlike the decline branch, which throws.
                    m_logger.Info($"An error occurred during VCD extension installation.");
                    MessageBox.Show($"An error occurred during installation.\nSee the logs for details.", mbTitle);
                }
            }
            else
            {
                m_logger.Warn("User declined VCD extension installation.");
                throw new Exception("To proceed you need to install ZVM extension");
            }
        }
    }
}
