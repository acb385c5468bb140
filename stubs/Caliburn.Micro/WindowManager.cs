/*
 * Stand-in for Caliburn.Micro's WPF window manager and platform provider (see BootstrapperBase.cs):
 * the view of a view model is found by name, QualeMex.ViewModels.XViewModel → QualeMex.Views.XView.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        Task ShowWindowAsync(object rootModel);
    }

    public class WindowManager : IWindowManager
    {
        /// <summary>
        /// Shows the model's view in a window titled by the model's Title, then activates the model.
        /// </summary>
        public async Task ShowWindowAsync(object rootModel)
        {
            var view = CreateView(rootModel);
            var window = view as Window ?? new Window
            {
                Content = view,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
            window.DataContext = rootModel;
            window.SetBinding(Window.TitleProperty, new Binding("Title"));
            window.Show();

            if (rootModel is IActivate activate)
            {
                await activate.ActivateAsync();
            }
        }

        private static FrameworkElement CreateView(object model)
        {
            var modelType = model.GetType();
            var viewName = modelType.FullName!.Replace(".ViewModels.", ".Views.");
            viewName = viewName.Substring(0, viewName.Length - "Model".Length);
            var viewType = modelType.Assembly.GetType(viewName)
                ?? throw new InvalidOperationException($"No view {viewName} for {modelType.FullName}");
            return (FrameworkElement)Activator.CreateInstance(viewType)!;
        }
    }

    /// <summary>
    /// Runs Caliburn's UI work, such as PublishOnUIThreadAsync handlers and property change
    /// notifications, on the application's dispatcher.
    /// </summary>
    internal class DispatcherPlatformProvider : DefaultPlatformProvider
    {
        private static System.Windows.Threading.Dispatcher Dispatcher => Application.Current.Dispatcher;

        public override void BeginOnUIThread(Action action) => Dispatcher.BeginInvoke(action);

        public override void OnUIThread(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(action);
            }
        }

        public override Task OnUIThreadAsync(Func<Task> action) =>
            Dispatcher.CheckAccess() ? action() : Dispatcher.InvokeAsync(action).Task.Unwrap();
    }
}
