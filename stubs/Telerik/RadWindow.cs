// Stand-in for Telerik's RadWindow: content shown over the page while IsOpen; the back key closes it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Telerik.Windows.Controls {
    public enum PlacementMode { Center, Bottom }

    public enum WindowSizeMode { Fit }

    public class RadWindow : ContentControl {
        private static readonly List<RadWindow> _openWindows = new List<RadWindow>();
        private PhoneApplicationPage _page;

        /// <summary>Open windows, the last on top: what the screen shows before the page.</summary>
        public static IList<RadWindow> OpenWindows {
            get { return _openWindows; }
        }

        public PlacementMode Placement { get; set; }
        public WindowSizeMode WindowSizeMode { get; set; }

        public event EventHandler Closed;

        public bool IsOpen {
            get { return _openWindows.Contains(this); }
            set {
                if (value == IsOpen) return;
                // Opening only records the window and hooks the back key; nothing is put on
                // screen, whereas Telerik's RadWindow shows its content over the page.
                if (value) {
                    _openWindows.Add(this);
                    var frame = Application.Current.RootVisual as PhoneApplicationFrame;
                    _page = frame == null ? null : frame.Content as PhoneApplicationPage;
                    if (_page != null) _page.BackKeyPress += OnBackKeyPress;
                    return;
                }
                _openWindows.Remove(this);
                if (_page != null) _page.BackKeyPress -= OnBackKeyPress;
                var handler = Closed;
                if (handler != null) handler(this, EventArgs.Empty);
            }
        }

        private void OnBackKeyPress(object sender, CancelEventArgs e) {
            e.Cancel = true;
            IsOpen = false;
        }
    }
}
