/*
 * Phone page whose constructor does nothing except load its markup.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Fensalix.App.Models;

namespace Fensalix.App.Views {
    public partial class PlaySongPage : PhoneApplicationPage {
        public PlaySongPage() {
            InitializeComponent();
        }
    }
}
