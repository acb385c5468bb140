using System.Windows;

namespace QualeMex
{
    public partial class App : Application
    {
    }
}
