/*
 * Forwards the sign-in view's password changes and log-in click to the ZcmLoginViewModel held in
 * DataContext. A PasswordBox's Password cannot be data-bound, so each change is copied across.
 */
using System.Windows;
using System.Windows.Controls;
using QualeMex.ViewModels;

namespace QualeMex.Views
{
    public partial class ZcmLoginView : UserControl
    {
        public ZcmLoginView()
        {
            InitializeComponent();
        }

        private ZcmLoginViewModel ViewModel => (ZcmLoginViewModel)DataContext;

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Password = ((PasswordBox)sender).Password;
        }

        private void OnLogInClick(object sender, RoutedEventArgs e)
        {
            ViewModel.LoginPressed(e);
        }
    }
}
