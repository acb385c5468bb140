/*
 * Login page for ZCM. Its fields start from saved login data, and the login command runs on a
 * background thread that disables the button, logs in, saves the connection settings and publishes
 * ZcmLoggedInMessage so the shell opens the publish page. Errors are logged and shown; afterwards
 * the progress is hidden and login is re-enabled.
 */
using Caliburn.Micro;
using NLog;
using System;
using System.Threading.Tasks;
using System.Windows;
using ZcmApiClient;
using ZcmApiClient.Resources;
using QualeMex.EventAggregator;
using QualeMex.Services;

namespace QualeMex.ViewModels
{
    public class ZcmLoginViewModel : Conductor<object>
    {
        private readonly IZcmApiClient m_zcmApiClient;

        private string m_zcmIp;
        /// <summary>
        /// Default port, replaced by the saved Port when previous login data exists.
        /// </summary>
        private string m_zcmPort = "9989";

        private string m_username;

        private bool m_canLogIn = true;

        private IEventAggregator m_eventAggregator;

        private readonly LoginDataService m_loginDataService = new LoginDataService();
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        public ZcmLoginViewModel(IZcmApiClient zcmApiClient, IEventAggregator eventAggregator)
        {
            m_zcmApiClient = zcmApiClient;
            m_eventAggregator = eventAggregator;
            LoadPreviousLoginData();
        }

        public string ZcmIp
        {
            get => m_zcmIp;
            set
            {
                m_zcmIp = value;
                NotifyOfPropertyChange();
            }
        }

        public string ZcmPort
        {
            get => m_zcmPort;
            set
            {
                m_zcmPort = value;
                NotifyOfPropertyChange();
            }
        }

        public string Username
        {
            get => m_username;
            set
            {
                m_username = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Has no change notification and is never filled from saved data, so the user types it
        /// each time.
        /// </summary>
        public string Password { get; set; }

        public bool CanLogIn
        {
            get => m_canLogIn;
            set
            {
                m_canLogIn = value;
                NotifyOfPropertyChange();
            }
        }

        public void LoginPressed(object e)
        {
            // Not awaited; ProcessLogInAsync catches its own exceptions.
            Task.Run(async () => await ProcessLogInAsync());
        }

        private async Task ProcessLogInAsync()
        {
            try
            {
                CanLogIn = false;
                await LogInAsync();
                // Reached only if LogInAsync returned without throwing; the shell reacts by
                // replacing this page.
                await m_eventAggregator.PublishOnUIThreadAsync(new ZcmLoggedInMessage());
            }
            catch (Exception e)
            {
                m_logger.Error(e);
                MessageBox.Show(e.Message);
            }
            finally
            {
                // Runs after success or failure: it hides the progress and lets the user try
                // again.
                await m_eventAggregator.PublishOnUIThreadAsync(new StatusChangedMessage(Status.GetHidden()));
                CanLogIn = true;
            }
        }

        private async Task LogInAsync()
        {
            ZcmApiConnectionSettings connectionSettings = new ZcmApiConnectionSettings
            {
                Host = ZcmIp,
                Port = ZcmPort,
                UserName = Username,
                Password = Password
            };

            m_logger.Info($"LogIn to ZCM {connectionSettings}");
            await m_eventAggregator.PublishOnUIThreadAsync(new StatusChangedMessage(new Status("Logging in to ZCM", 0)));
            // Synchronous call; its exceptions go to the catch in ProcessLogInAsync before
            // anything is saved.
            m_zcmApiClient.Login(connectionSettings);
            await m_eventAggregator.PublishOnUIThreadAsync(new StatusChangedMessage(new Status("Getting information from ZCM", 50)));
            // Saved only after Login returned, so a failed attempt never reaches this line.
            m_loginDataService.UpdateZcmLoginData(connectionSettings);
            m_logger.Info("Logged in");
        }

        private void LoadPreviousLoginData()
        {
            var loadedLogin = m_loginDataService.LoadZcmLoginData();
            if (loadedLogin == null)
            {
                return;
            }

            ZcmIp = loadedLogin.Host;
            // Assigned even if the saved value is null, which replaces the default "9989".
            ZcmPort = loadedLogin.Port;
            Username = loadedLogin.UserName;
        }
    }
}
