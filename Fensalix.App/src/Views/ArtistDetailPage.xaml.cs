/*
 * Phone page whose only code is the constructor loading its markup.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Fensalix.App.Views
{
    public partial class ArtistDetailPage : PhoneApplicationPage
    {
        public ArtistDetailPage()
        {
            InitializeComponent();
        }      
    }
}
