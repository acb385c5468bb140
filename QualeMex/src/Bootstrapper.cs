/*
 * Sets up the Caliburn.Micro application around one SimpleContainer. The constructor logs and
 * calls Initialize, which runs Configure to register the shell view model per request and the
 * window manager, event aggregator, both API clients and settings persistence as singletons. The
 * framework's GetInstance, GetAllInstances and BuildUp all delegate to that same container, and
 * OnStartup shows the shell as the root view. Any exception left unhandled in the app domain is
 * logged and shown in a message box.
 */
using Caliburn.Micro;
using NLog;
using System;
using System.Collections.Generic;
using System.Windows;
using VcdOpenApiClient;
using QualeMex.ViewModels;
using QualeMex.Services.Persistance;
using ZcmApiClient;
using ZcmApiClient.Implementation;

namespace QualeMex
{
    public class Bootstrapper : BootstrapperBase
    {
        /// <summary>
        /// Passing true ties the bootstrapper to the WPF Application, so OnStartup runs on the
        /// application's Startup event.
        /// </summary>
        public Bootstrapper() : base(true)
        {
            m_logger.Info("Starting app");
            Initialize();
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            DisplayRootViewForAsync<ShellViewModel>();
        }

        protected override void Configure()
        {
            m_logger.Info("Starting Configure");
            // PerRequest gives a new ShellViewModel on each resolve, while the singletons below
            // are one instance shared by everything that resolves them.
            m_container.PerRequest<ShellViewModel>();
            // The handler is attached inside Configure, so exceptions thrown before Initialize
            // reaches this line do not come here.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            m_container.Singleton<IWindowManager, WindowManager>();
            m_container.Singleton<IEventAggregator, Caliburn.Micro.EventAggregator>();

            m_container.Singleton<IZcmApiClient, ZcmApiClient.Implementation.ZcmApiClient>();
            m_container.Singleton<IVcdApiClient, VcdApiClient>();

            m_container.Singleton<IPersistanceSettingsService, PersistanceSettingsService>();

            m_logger.Info("Configure finished");
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject is typed as object and may not be an Exception, which is why the
            // else branch exists.
            var exception = args.ExceptionObject as Exception;

            if (exception != null)
            {
                m_logger.Error(exception, $"Unhandled Exception Message: {exception.Message} \nInnerException: {exception.InnerException?.Message}");

                MessageBox.Show(exception.Message);
            }
            else
            {
                var unknownErrorMessage = "Unknown error";
                m_logger.Error(unknownErrorMessage);
                MessageBox.Show(unknownErrorMessage);
            }
        }

        protected override object GetInstance(Type service, string key)
        {
            return m_container.GetInstance(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return m_container.GetAllInstances(service);
        }

        protected override void BuildUp(object instance)
        {
            m_container.BuildUp(instance);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the logger and container exist
        /// when the constructor logs and calls Initialize.
        /// </summary>
        readonly SimpleContainer m_container = new SimpleContainer();
        readonly Logger m_logger = LogManager.GetCurrentClassLogger();
    }
}
