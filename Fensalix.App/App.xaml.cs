using System.Windows;

namespace Fensalix.App
{
    public partial class App : Application
    {
        /// <summary>
        /// Builds App.xaml, whose resources hold the bootstrapper that starts the framework.
        /// </summary>
        public App()
        {
            InitializeComponent();
        }
    }
}
