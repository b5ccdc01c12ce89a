/*
 * Code-behind for a phone page whose constructor only calls InitializeComponent to load its
 * markup.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Fensalix.App.Framework;

namespace Fensalix.App.Views
{
    public partial class PlaylistDetailPage : PhoneApplicationPage
    {        
        public PlaylistDetailPage()
        {
            InitializeComponent();
        }
    }
}
