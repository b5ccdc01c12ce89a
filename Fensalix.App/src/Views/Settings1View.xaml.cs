using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Fensalix.App.Views
{
    public partial class Settings1View : UserControl
    {
        /// <summary>
        /// Loads the controls declared in the matching XAML.
        /// </summary>
        public Settings1View()
        {
            InitializeComponent();
        }
    }
}
