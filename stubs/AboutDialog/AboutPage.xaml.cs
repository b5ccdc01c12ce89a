// Stand-in for the third-party about page the app navigates to.
using Microsoft.Phone.Controls;

namespace YourLastAboutDialog
{
    public partial class AboutPage : PhoneApplicationPage
    {
        public AboutPage()
        {
            InitializeComponent();
        }
    }
}
