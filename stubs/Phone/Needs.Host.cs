// Stand-in helper the host needs from the phone stand-in: the app's root frame, to follow its navigation.
using System.Windows;

namespace Microsoft.Phone.Controls
{
    public partial class PhoneApplicationFrame
    {
        /// <summary>Stand-in helper: the frame the phone shows (the app's root visual, else the first made).</summary>
        public static PhoneApplicationFrame Root
        {
            get { return (Application.Current == null ? null : Application.Current.RootVisual as PhoneApplicationFrame) ?? First; }
        }
    }
}
