/*
 * Code-behind that only loads the shell view's XAML layout.
 */
using System.Windows.Controls;

namespace QualeMex.Views
{
    public partial class ShellView : UserControl
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
