/*
 * User control whose constructor just loads its markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Fensalix.App.Views
{
    public partial class SongsDetailView : UserControl
    {
        public SongsDetailView()
        {
            InitializeComponent();
        }
    }
}
