/*
 * Root window model: it opens the ZCM login page first, swaps in a new publish page when a
 * ZcmLoggedInMessage arrives, and copies each StatusChangedMessage into Status for the progress
 * display. Both pages get the services injected here.
 */
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using ZcmApiClient;
using MineFen;
using QualeMex.EventAggregator;
using QualeMex.Services.Persistance;
using IVcdApiClient = VcdOpenApiClient.IVcdApiClient;

namespace QualeMex.ViewModels
{
    public class ShellViewModel : Conductor<object>,
        IHandle<ZcmLoggedInMessage>, IHandle<StatusChangedMessage>
    {
        private readonly IZcmApiClient m_zcmApiClient;
        private readonly IEventAggregator m_eventAggregator;
        private readonly IVcdApiClient m_vcdApiClient;
        private readonly IPersistanceSettingsService m_persistanceSettingsService;

        private Status m_status;
        private string m_title;

        public ShellViewModel(IZcmApiClient zcmApiClient, IEventAggregator eventAggregator, IVcdApiClient vcdApiClient, IPersistanceSettingsService persistanceSettingsService)
        {
            // Activated before the fields are set; the login page gets the client and aggregator
            // straight from the parameters.
            ActivateItemAsync(new ZcmLoginViewModel(zcmApiClient, eventAggregator));
            m_zcmApiClient = zcmApiClient;
            m_eventAggregator = eventAggregator;
            m_vcdApiClient = vcdApiClient;
            m_persistanceSettingsService = persistanceSettingsService;
            // Handlers run on the publishing thread; the pages publish with
            // PublishOnUIThreadAsync, so both HandleAsync methods run on the UI thread.
            eventAggregator.SubscribeOnPublishedThread(this);
            Status = Status.GetHidden();
        }

        public Status Status
        {
            get => m_status;
            set
            {
                m_status = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Recomputed on each read by reading the plugin manifest.
        /// </summary>
        public string Title => "Ixdavan Plugin Manager - Plugin version " + IxdavanPluginTemplateFiller.ReadPluginManifest().Version;

        public Task HandleAsync(ZcmLoggedInMessage message, CancellationToken cancellationToken)
        {
            // Each message builds a fresh publish page, which replaces the login page as the
            // conductor's single active item.
            return ActivateItemAsync(new PublishPluginViewModel(m_zcmApiClient, m_vcdApiClient, m_eventAggregator, m_persistanceSettingsService), cancellationToken);
        }

        public Task HandleAsync(StatusChangedMessage message, CancellationToken cancellationToken)
        {
            Status = message.Status;
            return Task.CompletedTask;
        }
    }
}
