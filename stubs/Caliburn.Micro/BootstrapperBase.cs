/*
 * Stand-in for the WPF part of Caliburn.Micro, which the registry serves only at 2.0.2, without the
 * async API the program uses. It holds what the program's Bootstrapper calls, on Caliburn.Micro.Core:
 * start-up on the application's Startup, the IoC hand-over, and the root view display.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        /// <summary>
        /// With useApplication, OnStartup runs on the current WPF application's Startup event.
        /// </summary>
        protected BootstrapperBase(bool useApplication = true)
        {
            if (useApplication)
            {
                Application.Current.Startup += OnStartup;
            }
        }

        /// <summary>
        /// Makes Caliburn run UI work on WPF's dispatcher, hands IoC to the overrides and runs
        /// Configure.
        /// </summary>
        public void Initialize()
        {
            PlatformProvider.Current = new DispatcherPlatformProvider();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
            Configure();
        }

        protected virtual void Configure()
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected abstract object GetInstance(Type service, string key);

        protected abstract IEnumerable<object> GetAllInstances(Type service);

        protected abstract void BuildUp(object instance);

        /// <summary>
        /// Shows the view model's view as the main window through the registered window manager.
        /// </summary>
        protected Task DisplayRootViewForAsync<TViewModel>()
        {
            return IoC.Get<IWindowManager>().ShowWindowAsync(IoC.GetInstance(typeof(TViewModel), null));
        }
    }
}
