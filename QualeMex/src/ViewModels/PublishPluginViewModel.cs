/*
 * Runs the publish page. ZVM models are loaded at construction, and each one's reachability is
 * checked then and again whenever its Ip changes. The install command runs a fixed sequence on a
 * background thread: VCD login, AMQP and MQTT extension setup, lookup of the existing Ixdavan
 * plugin, archive generation from ZVM data, plugin registration if absent, and replacement of its
 * uploaded resource. Progress goes out as StatusChangedMessage at 0, 20, 40, 60 and 80 percent and
 * is hidden in the finally block. _ixdavanPluginMetadata is the state shared by lookup,
 * registration and upload, and only a successful run persists page, ZVM and login data.
 */
using Caliburn.Micro;
using NLog;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using VcdOpenApiClient;
using VcdOpenApiClient.Authentication;
using VcdOpenApiClient.DataTransferObjects;
using ZcmApiClient;
using MineFen;
using MineFen.DTO;
using QualeMex.Models;
using QualeMex.Services;
using QualeMex.Services.Persistance;

namespace QualeMex.ViewModels
{
    public class PublishPluginViewModel : PropertyChangedBase
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null until a plugin with vendor "Ixdavan" is found or created in VCD; the Id and Exists
        /// helpers below depend on it.
        /// </summary>
        private UiPluginMetadataExtended _ixdavanPluginMetadata;
        private string IxdavanPluginId => _ixdavanPluginMetadata?.Id;
        private bool IxdavanPluginExists => _ixdavanPluginMetadata != null;

        private readonly IxdavanPluginFileSaver m_ixdavanPluginFileSaver;
        private IEventAggregator m_eventAggregator;
        private readonly IVcdApiClient m_vcdApiClient;
        private readonly ZvmDataLoadingService m_zvmDataLoadingService;
        private readonly VcdAmqpExtensionService m_vcdAmqpExtensionService;
        private readonly VcdMqttExtensionService m_vcdMqttExtensionService;
        private readonly ZvmConnectivityService m_zvmConnectivityService;

        /// <summary>
        /// Created by its initializer, which runs before the constructor body, so
        /// LoadPreviousLoginData can use it as the constructor's first step.
        /// </summary>
        private readonly LoginDataService m_loginDataService = new LoginDataService();

        public BindableCollection<ZvmModel> Zvms { get; set; } = new BindableCollection<ZvmModel>();

        /// <summary>
        /// Default settings; they stay in place when LoadPreviousLoginData finds nothing saved.
        /// </summary>
        private PublishPluginPageSettings m_pageSettings = new PublishPluginPageSettings();

        /// <summary>
        /// True while idle; InstallPluginAsync sets it false for the whole run and back to true in
        /// its finally block.
        /// </summary>
        private bool m_canInstallPlugin = true;

        public PublishPluginViewModel(
            IZcmApiClient zcmApiClient,
            IVcdApiClient vcdApiClient,
            IEventAggregator eventAggregator,
            IPersistanceSettingsService persistanceSettingsService)
        {
            // Runs before the services are assigned; it only needs m_loginDataService and
            // PageSettings, both already set by field initializers.
            LoadPreviousLoginData();
            m_vcdApiClient = vcdApiClient;
            m_eventAggregator = eventAggregator;
            m_zvmDataLoadingService = new ZvmDataLoadingService(zcmApiClient, persistanceSettingsService);
            m_ixdavanPluginFileSaver = new IxdavanPluginFileSaver(new IxdavanPluginFileGenerator());
            m_vcdAmqpExtensionService = new VcdAmqpExtensionService(vcdApiClient);
            m_vcdMqttExtensionService = new VcdMqttExtensionService(vcdApiClient);
            m_zvmConnectivityService = new ZvmConnectivityService();
            // Called last because each model's check goes through m_zvmConnectivityService, which
            // must already be assigned.
            InitializeZvmsList();
        }

        /// <summary>
        /// Each check starts without being awaited, so models are added at once with a status that
        /// may still change; the PropertyChanged subscription restarts the check whenever that
        /// model's Ip is edited.
        /// </summary>
        private void InitializeZvmsList()
        {
            foreach (var zvmModel in m_zvmDataLoadingService.GetZvmModels())
            {
                UpdateZvmConnectionStatusAsync(zvmModel);
                zvmModel.PropertyChanged += Zvm_PropertyChanged;
                Zvms.Add(zvmModel);
            }
        }

        /// <summary>
        /// Only changes to Ip restart the check; any other property change, such as one to
        /// ConnectionStatus, is ignored.
        /// </summary>
        private void Zvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var zvmModel = sender as ZvmModel;
            if (zvmModel == null)
            {
                return;
            }

            if (e.PropertyName != nameof(ZvmModel.Ip))
            {
                return;
            }

            UpdateZvmConnectionStatusAsync(zvmModel);
        }

        /// <summary>
        /// This is async void, so nothing can await it or see its exceptions; any failure in the
        /// check is caught here, shown as "Connection error" and logged.
        /// </summary>
        private async void UpdateZvmConnectionStatusAsync(ZvmModel model)
        {
            try
            {
                await CheckZvmConnectionStatusAsync(model);
            }
            catch (Exception e)
            {
                model.ConnectionStatus = "Connection error";
                m_logger.Error(e, "Exception occured on checking the ZVM connectivity.");
            }
        }

        private async Task CheckZvmConnectionStatusAsync(ZvmModel zvmModel)
        {
            bool isUrlCorrect = Uri.IsWellFormedUriString($"https://{zvmModel.Ip}", UriKind.Absolute);
            if (!isUrlCorrect)
            {
                zvmModel.ConnectionStatus = "Incorrect URL format";
                return;
            }

            zvmModel.ConnectionStatus = "Pending connection";
            // Captured before the await so the result can be matched against the Ip that was
            // actually checked.
            var ip = zvmModel.Ip;
            bool isZvmConnected = await m_zvmConnectivityService.CheckZvmConnectionAsync(ip);
            // The IP was edited meanwhile, so the status belongs to the check of the new one.
            if (ip != zvmModel.Ip)
            {
                return;
            }

            if (isZvmConnected)
            {
                zvmModel.ConnectionStatus = "Successful";
            }
            else
            {
                zvmModel.ConnectionStatus = "Connection error";
            }
        }

        public bool CanInstallPlugin
        {
            get => m_canInstallPlugin;
            set
            {
                m_canInstallPlugin = value;
                NotifyOfPropertyChange();
            }
        }

        public PublishPluginPageSettings PageSettings
        {
            get => m_pageSettings;
            set
            {
                m_pageSettings = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Any status other than exactly "Successful" counts, including "Pending connection" for a
        /// check still running, so the user is asked to confirm; an empty Zvms list never prompts.
        /// The install starts on the thread pool and is not awaited, so InstallPluginAsync handles
        /// its own errors.
        /// </summary>
        public void InstallPluginPressed(object e)
        {
            bool isConnectionFailuresFound = Zvms.Any(x => x.ConnectionStatus != "Successful");
            if (isConnectionFailuresFound)
            {
                if (!IsForceInstall())
                {
                    return;
                }
            }

            Task.Run(async () => await InstallPluginAsync());
        }

        private bool IsForceInstall()
        {
            // Modal Yes/No dialog; only Yes proceeds, so No cancels the install before anything is
            // sent to VCD.
            var result = MessageBox.Show(
                "At least one of the ZVMs isn't reachable. Install plugin anyway?",
                "VCD Plugin extension installation", MessageBoxButton.YesNo);

            return result == MessageBoxResult.Yes;
        }

        public void HideHint()
        {
            PageSettings.HintVisibility = Visibility.Collapsed;
        }

        private async Task InstallPluginAsync()
        {
            // Starts empty so the finally block has a path to pass on even when a step before
            // generation throws.
            string pluginFilePath = string.Empty;
            try
            {
                // Checked before the button is disabled; a missing alias throws into the catch
                // below, so nothing is sent to VCD.
                ValidateZvmAliases();
                CanInstallPlugin = false;
                m_logger.Info($"Connecting to VCD on Host: '{PageSettings.VcdIp}'");
                var connectionSettings = new VcdOpenApiConnectionSettings
                {
                    Host = PageSettings.VcdIp,
                    UserName = PageSettings.Username,
                    Password = PageSettings.Password
                };

                // Order matters: login and plugin lookup must finish before upload, which relies
                // on _ixdavanPluginMetadata.
                await ConfigureVcdAsync(connectionSettings);
                (pluginFilePath, UiPluginMetadata pluginMetadata) = await GeneratePluginFileAsync();

                await UploadPluginAsync(pluginFilePath, pluginMetadata);
                // Persistence happens only here, so a failed run keeps the previously saved
                // settings.
                AfterPluginInstallation(connectionSettings);
            }
            catch (Exception e)
            {
                // Any step's exception ends the run here: it is logged and its message shown, and
                // the steps after the failing one are skipped.
                m_logger.Error(e);
                MessageBox.Show(e.Message, "Error");
            }
            finally
            {
                // Runs on success and failure alike: it hides the progress, removes the archive
                // unless configured to keep it, and re-enables install.
                await m_eventAggregator.PublishOnUIThreadAsync(new StatusChangedMessage(Status.GetHidden()));
                DeletePluginFileIfNeeded(pluginFilePath);
                CanInstallPlugin = true;
            }
        }

        private void DeletePluginFileIfNeeded(string filePath)
        {
            // The PreservePluginArchive app setting must parse as a boolean: "True" keeps the
            // archive and only logs its path, while "False" deletes it. bool.Parse throws if the
            // key is missing or holds any other text.
            bool preservePluginArchive = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["PreservePluginArchive"]);
            if (preservePluginArchive)
            {
                m_logger.Debug($"Preserving plugin file '{filePath}'");
                return;
            }

            m_logger.Debug($"Deleting plugin file '{filePath}'");
            m_ixdavanPluginFileSaver.DeleteFileLeniently(filePath);
        }

        private void ValidateZvmAliases()
        {
            // Lazy query, enumerated by both Any and Join. For example, ZVMs "A" with Alias "" and
            // "B" with Alias " " are both blank, so the message lists "A, B".
            var invalidZvms = Zvms.Where(x => string.IsNullOrWhiteSpace(x.Alias)).Select(x => x.ZvmName);
            if (invalidZvms.Any())
            {
                throw new ArgumentException("Please, fill 'Tenant UI display name' for next ZVMs [ " + string.Join(", ", invalidZvms) + " ]");
            }
        }

        private async Task<(string, UiPluginMetadata)> GeneratePluginFileAsync()
        {
            await m_eventAggregator.PublishOnUIThreadAsync(new StatusChangedMessage(new Status("Generating the plugin", 60)));
            // Each ZvmModel is cast to ZvmInfo and gathered in a hash set, so entries that are
            // equal under ZvmInfo's equality collapse into one before the mapping is built.
            var zvms = Zvms.Select(x => (ZvmInfo)x).ToHashSet();
            OrgVdcToIxdavanResourcesMapping orgVdcToIxdavanResourcesMapping = m_zvmDataLoadingService.GetOrgVdcToIxdavanResourcesMapping(zvms);
            // Read from the VCD client after ConfigureVcdAsync has logged in.
            orgVdcToIxdavanResourcesMapping.VcdApiVersion = m_vcdApiClient.VcdApiVersion;
            var (filePath, pluginMetadata) = m_ixdavanPluginFileSaver.SavePluginFile(orgVdcToIxdavanResourcesMapping);

            // The file check only decides whether to log; the path and metadata are returned
            // either way.
            if (File.Exists(filePath))
            {
                m_logger.Info($"New plugin file: '{filePath}' generated");
            }
            return (filePath, pluginMetadata);
        }

        private async Task UploadPluginAsync(string pluginFilePath, UiPluginMetadata pluginMetadata)
        {
            await m_eventAggregator.PublishOnUIThreadAsync(new StatusChangedMessage(new Status("Publishing the plugin", 80)));
            var ixdavanPluginFile = new IxdavanPluginFile(pluginFilePath, pluginMetadata);

            // No plugin was found during the lookup, so the metadata is registered first and the
            // returned record becomes _ixdavanPluginMetadata, giving IxdavanPluginId a value for
            // the upload; a 300 ms pause follows before the upload.
            if (!IxdavanPluginExists)
            {
                _ixdavanPluginMetadata = m_vcdApiClient.AddUiPlugin(ixdavanPluginFile.PluginMetadata);
                await Task.Delay(300);
            }

            UploadUiPluginResources(ixdavanPluginFile);
        }

        /// <summary>
        /// Shows success, then copies the connection settings into PageSettings and saves the ZVM
        /// settings and the page data, in that order.
        /// </summary>
        private void AfterPluginInstallation(VcdOpenApiConnectionSettings connectionSettings)
        {
            MessageBox.Show("Ixdavan plugin successfully installed");
            m_logger.Info("Ixdavan plugin successfully installed");

            PageSettings.UpdateData(connectionSettings);
            m_zvmDataLoadingService.SaveZvmPersistanceSettings(Zvms);
            m_loginDataService.UpdatePublishPluginPageData(PageSettings);
        }

        /// <summary>
        /// VCD is queried afresh instead of using the cached field, so a plugin registered moments
        /// earlier is included; an already uploaded resource is deleted before the new bytes are
        /// sent.
        /// </summary>
        private void UploadUiPluginResources(IxdavanPluginFile ixdavanPluginFile)
        {
            if (GetIxdavanPluginMetadata().IsPluginResourceInstalled())
            {
                m_vcdApiClient.DeleteUiPluginResource(_ixdavanPluginMetadata.Id);
            }

            // The whole archive is read into memory and sent as one byte array.
            var pluginFile = File.ReadAllBytes(ixdavanPluginFile.FilePath);
            m_vcdApiClient.UploadUiPluginResource(IxdavanPluginId, pluginFile);
            m_logger.Info($"Uploaded plugin file of Verion: '{ixdavanPluginFile.PluginMetadata.Version}'");
        }

        /// <summary>
        /// Login comes first because the extension checks and the plugin lookup that follow all go
        /// through the same client.
        /// </summary>
        private async Task ConfigureVcdAsync(VcdOpenApiConnectionSettings connectionSettings)
        {
            await m_eventAggregator.PublishOnUIThreadAsync(new StatusChangedMessage(new Status("Logging in to VCD", 0)));
            m_vcdApiClient.Login(connectionSettings);
            m_logger.Info($"Logged in to VCD on Host: '{PageSettings.VcdIp}");

            await m_eventAggregator.PublishOnUIThreadAsync(new StatusChangedMessage(new Status("Verifying VCD extension", 20)));
            m_vcdAmqpExtensionService.InstallVcdAmqpExtensionIfNotInstalled();
            m_vcdMqttExtensionService.InstallVcdMqttExtensionIfNotInstalled();

            await m_eventAggregator.PublishOnUIThreadAsync(new StatusChangedMessage(new Status("Getting plugin info", 40)));
            UpdatePluginInfo();
        }

        private void LoadPreviousLoginData()
        {
            var loadedPublishPluginPageSettings = m_loginDataService.LoadPublishPluginPageData();
            if (loadedPublishPluginPageSettings == null)
            {
                return;
            }

            PageSettings = loadedPublishPluginPageSettings;
        }

        /// <summary>
        /// Stores the lookup result in every case except when both it and the field are null. For
        /// example, a plugin stored by an earlier run but since removed from VCD returns null here,
        /// so the field is cleared and UploadPluginAsync registers it again.
        /// </summary>
        private void UpdatePluginInfo()
        {
            var ixdavanPlugin = GetIxdavanPluginMetadata();
            if (ixdavanPlugin == null && !IxdavanPluginExists)
            {
                return;
            }

            _ixdavanPluginMetadata = ixdavanPlugin;
        }

        private UiPluginMetadataExtended GetIxdavanPluginMetadata()
        {
            // Matches on vendor only; if several plugins share it, the first in the returned list
            // wins.
            return m_vcdApiClient.GetUiPlugins().FirstOrDefault(plugin => plugin.Vendor.Equals(UiPluginMetadata.IXDAVAN_VENDOR));
        }
    }
}
