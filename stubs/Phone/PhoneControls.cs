// Stand-in for the Windows Phone SDK's Microsoft.Phone.Controls: PhoneApplicationFrame,
// PhoneApplicationPage (app bar, back key), Pivot/PivotItem and the toolkit's ToggleSwitch.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }

    public partial class PhoneApplicationFrame : Frame
    {
        /// <summary>The app's first frame: the one the phone shows and navigates at start.</summary>
        internal static PhoneApplicationFrame First;

        public PhoneApplicationFrame()
        {
            if (First == null) First = this;
        }

        /// <summary>
        /// Stand-in helper: the phone's back key. The page's BackKeyPress may cancel it; otherwise the
        /// frame goes back, or with nothing to go back to the app closes (returns false).
        /// </summary>
        public bool PressBackKey()
        {
            var page = Content as PhoneApplicationPage;
            var args = new CancelEventArgs();
            if (page != null) page.BackKey(args);
            if (args.Cancel) return true;
            if (CanGoBack)
            {
                GoBack();
                return true;
            }
            PhoneApplicationService.Current.Close();
            return false;
        }
    }

    public partial class PhoneApplicationPage : Page
    {
        private readonly Dictionary<string, object> _state = new Dictionary<string, object>();

        public IApplicationBar ApplicationBar { get; set; }

        /// <summary>
        /// Starts at 0, which names no SupportedPageOrientation value, unlike the platform, where a
        /// page defaults to Portrait.
        /// </summary>
        public SupportedPageOrientation SupportedOrientations { get; set; }

        public PageOrientation Orientation { get; set; }

        public IDictionary<string, object> State
        {
            get { return _state; }
        }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        internal void BackKey(CancelEventArgs e)
        {
            var handler = BackKeyPress;
            if (handler != null) handler(this, e);
            OnBackKeyPress(e);
        }
    }

    /// <summary>Shows one item at a time; the first item is selected when items arrive.</summary>
    public partial class Pivot : Selector
    {
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(Pivot), null);
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Pivot), null);

        public DataTemplate HeaderTemplate { get { return (DataTemplate)GetValue(HeaderTemplateProperty); } set { SetValue(HeaderTemplateProperty, value); } }

        public object Title { get { return GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }

        public DataTemplate TitleTemplate { get; set; }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedItem == null && Items.Count > 0) SelectedIndex = 0;
        }
    }

    public partial class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public partial class ToggleSwitch : ContentControl
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleSwitch), new PropertyMetadata(false, (d, e) => ((ToggleSwitch)d).OnIsCheckedChanged((bool?)e.NewValue)));

        public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }

        public object Header { get; set; }

        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;

        private void OnIsCheckedChanged(bool? value)
        {
            // A null IsChecked raises Unchecked here, unlike the toolkit's ToggleSwitch, which
            // raises Indeterminate for null.
            var handler = value == true ? Checked : Unchecked;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }
    }
}
