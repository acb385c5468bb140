/*
 * Forwards the publish page's password changes and its hide-hint and install clicks to the
 * PublishPluginViewModel held in DataContext. A PasswordBox's Password cannot be data-bound, so
 * each change is copied across by hand.
 */
using System.Windows;
using System.Windows.Controls;
using QualeMex.ViewModels;

namespace QualeMex.Views
{
    public partial class PublishPluginView : UserControl
    {
        public PublishPluginView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast is made on every use and throws if DataContext is not a PublishPluginViewModel.
        /// </summary>
        private PublishPluginViewModel ViewModel => (PublishPluginViewModel)DataContext;

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.PageSettings.Password = ((PasswordBox)sender).Password;
        }

        private void OnHideHintClick(object sender, RoutedEventArgs e)
        {
            ViewModel.HideHint();
        }

        private void OnInstallPluginClick(object sender, RoutedEventArgs e)
        {
            ViewModel.InstallPluginPressed(e);
        }
    }
}
