// Stand-in for the Windows Phone SDK's Microsoft.Phone.Shell: the app bar, SystemTray and its
// ProgressIndicator, PhoneApplicationService (the app's lifecycle) and IdleDetectionMode.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode { Default, Minimized }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
        double Opacity { get; set; }
        ApplicationBarMode Mode { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    public interface IApplicationBarMenuItem
    {
        bool IsEnabled { get; set; }
        string Text { get; set; }
        event EventHandler Click;
    }

    public interface IApplicationBarIconButton : IApplicationBarMenuItem
    {
        Uri IconUri { get; set; }
    }

    [ContentProperty("Buttons")]
    public partial class ApplicationBar : IApplicationBar
    {
        private readonly ArrayList _buttons = new ArrayList();
        private readonly ArrayList _menuItems = new ArrayList();

        public ApplicationBar()
        {
            IsVisible = IsMenuEnabled = true;
            Opacity = 1;
        }

        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }
        public double Opacity { get; set; }
        public ApplicationBarMode Mode { get; set; }
        public Color BackgroundColor { get; set; }
        public Color ForegroundColor { get; set; }
        /// <summary>
        /// No limit on the list here, unlike the platform's ApplicationBar, which does not accept
        /// more than four buttons.
        /// </summary>
        public IList Buttons { get { return _buttons; } }
        public IList MenuItems { get { return _menuItems; } }
    }

    public partial class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
            IsEnabled = true;
        }

        public ApplicationBarMenuItem(string text) : this()
        {
            Text = text;
        }

        public bool IsEnabled { get; set; }
        public string Text { get; set; }

        public event EventHandler Click;

        /// <summary>Stand-in helper: the user taps the item (nothing happens while it is disabled).</summary>
        public void PerformClick()
        {
            var handler = Click;
            if (IsEnabled && handler != null) handler(this, EventArgs.Empty);
        }
    }

    /// <summary>A menu item with an icon (here it shares the menu item's state and taps).</summary>
    public partial class ApplicationBarIconButton : ApplicationBarMenuItem, IApplicationBarIconButton
    {
        public ApplicationBarIconButton()
        {
        }

        public ApplicationBarIconButton(Uri iconUri)
        {
            IconUri = iconUri;
        }

        public Uri IconUri { get; set; }
    }

    public static partial class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.RegisterAttached("Opacity", typeof(double), typeof(SystemTray), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ProgressIndicatorProperty = DependencyProperty.RegisterAttached("ProgressIndicator", typeof(ProgressIndicator), typeof(SystemTray), null);

        public static bool GetIsVisible(DependencyObject element) { return (bool)element.GetValue(IsVisibleProperty); }
        public static void SetIsVisible(DependencyObject element, bool isVisible) { element.SetValue(IsVisibleProperty, isVisible); }
        public static double GetOpacity(DependencyObject element) { return (double)element.GetValue(OpacityProperty); }
        public static void SetOpacity(DependencyObject element, double opacity) { element.SetValue(OpacityProperty, opacity); }
        public static ProgressIndicator GetProgressIndicator(DependencyObject element) { return (ProgressIndicator)element.GetValue(ProgressIndicatorProperty); }
        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator progressIndicator) { element.SetValue(ProgressIndicatorProperty, progressIndicator); }
    }

    public partial class ProgressIndicator : DependencyObject
    {
        /// <summary>
        /// Plain properties here, unlike the platform, where IsVisible, IsIndeterminate, Text and
        /// Value are dependency properties that can take a binding.
        /// </summary>
        public bool IsVisible { get; set; }
        public bool IsIndeterminate { get; set; }
        public string Text { get; set; }
        public double Value { get; set; }
    }

    public enum IdleDetectionMode { Enabled, Disabled }

    public enum StartupMode { Launch, Activate }

    public enum DeactivationReason { ApplicationAction, PowerSaving, ResourcesUnavailable }

    public partial class LaunchingEventArgs : EventArgs
    {
    }

    public partial class ActivatedEventArgs : EventArgs
    {
        public bool IsApplicationInstancePreserved { get; internal set; }
    }

    public partial class DeactivatedEventArgs : EventArgs
    {
        public DeactivationReason Reason { get; internal set; }
    }

    public partial class ClosingEventArgs : EventArgs
    {
    }

    /// <summary>The app's lifecycle as the phone drives it; State outlives a suspension.</summary>
    public partial class PhoneApplicationService
    {
        private static PhoneApplicationService _current;
        private readonly Dictionary<string, object> _state = new Dictionary<string, object>();

        public PhoneApplicationService()
        {
            _current = this;
            UserIdleDetectionMode = ApplicationIdleDetectionMode = IdleDetectionMode.Enabled;
        }

        public static PhoneApplicationService Current
        {
            get { return _current; }
            internal set { _current = value; }
        }

        public IDictionary<string, object> State
        {
            get { return _state; }
        }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }
        public StartupMode StartupMode { get; private set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching()
        {
            StartupMode = StartupMode.Launch;
            var handler = Launching;
            if (handler != null) handler(this, new LaunchingEventArgs());
        }

        /// <summary>Stand-in helper (UI thread): the user leaves the app; it stays in memory.</summary>
        public void Suspend()
        {
            var frame = Frame;
            if (frame != null) frame.Leave();
            var handler = Deactivated;
            if (handler != null) handler(this, new DeactivatedEventArgs { Reason = DeactivationReason.ApplicationAction });
        }

        /// <summary>Stand-in helper (UI thread): the user returns to the suspended app.</summary>
        public void Resume()
        {
            StartupMode = StartupMode.Activate;
            var handler = Activated;
            // Always true, because the stub keeps the suspended app in memory. The case where the
            // platform ends the process and Activated reports false never occurs here.
            if (handler != null) handler(this, new ActivatedEventArgs { IsApplicationInstancePreserved = true });
            var frame = Frame;
            if (frame != null) frame.Return();
        }

        /// <summary>Stand-in helper (UI thread): the app closes (back from its first page).</summary>
        public void Close()
        {
            var handler = Closing;
            if (handler != null) handler(this, new ClosingEventArgs());
            if (Application.Current != null) Application.Current.RaiseExit();
            Deployment.Current.Dispatcher.StopTimers();
            Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.AppClosed();
        }

        private static PhoneApplicationFrame Frame
        {
            get { return (Application.Current == null ? null : Application.Current.RootVisual as PhoneApplicationFrame) ?? PhoneApplicationFrame.First; }
        }
    }
}
