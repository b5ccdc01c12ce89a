// Stand-in for the Windows Phone SDK's page navigation: System.Windows.Controls.Frame and Page,
// System.Windows.Navigation (NavigationService, NavigationContext, the event args, JournalEntry).
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public delegate void NavigationStoppedEventHandler(object sender, NavigationEventArgs e);

    public partial class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
            IsCancelable = true;
            IsNavigationInitiator = true;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public bool IsCancelable { get; internal set; }
        public bool IsNavigationInitiator { get; internal set; }
    }

    public partial class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri)
        {
            Content = content;
            Uri = uri;
            IsNavigationInitiator = true;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; internal set; }
        public bool IsNavigationInitiator { get; internal set; }
    }

    public partial class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public sealed partial class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed partial class JournalEntry : DependencyObject
    {
        internal System.Windows.Controls.Page Page;

        public Uri Source { get; internal set; }
    }

    /// <summary>A page's view of its frame.</summary>
    public sealed partial class NavigationService
    {
        private readonly System.Windows.Controls.Frame _frame;

        internal NavigationService(System.Windows.Controls.Frame frame)
        {
            _frame = frame;
        }

        public Uri Source { get { return _frame.Source; } set { _frame.Source = value; } }
        public Uri CurrentSource { get { return _frame.CurrentSource; } }
        public bool CanGoBack { get { return _frame.CanGoBack; } }
        public bool CanGoForward { get { return _frame.CanGoForward; } }
        public IEnumerable<JournalEntry> BackStack { get { return _frame.BackStack; } }

        public event NavigatingCancelEventHandler Navigating { add { _frame.Navigating += value; } remove { _frame.Navigating -= value; } }
        public event NavigatedEventHandler Navigated { add { _frame.Navigated += value; } remove { _frame.Navigated -= value; } }
        public event NavigationFailedEventHandler NavigationFailed { add { _frame.NavigationFailed += value; } remove { _frame.NavigationFailed -= value; } }

        public bool Navigate(Uri source) { return _frame.Navigate(source); }
        public void GoBack() { _frame.GoBack(); }
        public void GoForward() { _frame.GoForward(); }
        public void StopLoading() { _frame.StopLoading(); }
        public JournalEntry RemoveBackEntry() { return _frame.RemoveBackEntry(); }
    }
}

namespace System.Windows.Controls
{
    public partial class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; internal set; }

        public string Title { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void NavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
    }

    /// <summary>
    /// Shows one page at a time. Navigate raises Navigating (cancellable) at once, then, on the UI
    /// thread, finds the page by its XAML path ("/Views/X.xaml" is the class named by that XAML's
    /// x:Class), makes it the Content and raises Navigated. Pages left are kept on the back stack.
    /// </summary>
    public partial class Frame : ContentControl
    {
        private readonly List<JournalEntry> _back = new List<JournalEntry>();
        private readonly NavigationService _service;

        public Frame()
        {
            _service = new NavigationService(this);
        }

        /// <summary>
        /// Source reads back CurrentSource here, so right after Navigate it still gives the old URI
        /// until the queued completion runs. On the platform, Source already names the page being
        /// navigated to.
        /// </summary>
        public Uri Source { get { return CurrentSource; } set { Navigate(value); } }
        public Uri CurrentSource { get; private set; }
        public bool CanGoBack { get { return _back.Count > 0; } }
        public bool CanGoForward { get { return false; } }

        /// <summary>Most recent first.</summary>
        public IEnumerable<JournalEntry> BackStack
        {
            get { return Enumerable.Reverse(_back).ToList(); }
        }

        public event NavigatingCancelEventHandler Navigating;
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;
        public event NavigationStoppedEventHandler NavigationStopped;

        public bool Navigate(Uri source)
        {
            if (!RaiseNavigating(source, NavigationMode.New)) return false;
            // Each call queues its own completion, so two Navigate calls made before the queue
            // runs show both pages in turn and put the first on the back stack. The platform
            // instead stops the earlier pending navigation.
            Dispatcher.BeginInvoke(() => Complete(source, NavigationMode.New, null));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("Cannot go back when CanGoBack is false.");
            var entry = _back[_back.Count - 1];
            if (!RaiseNavigating(entry.Source, NavigationMode.Back)) return;
            _back.Remove(entry);
            Dispatcher.BeginInvoke(() => Complete(entry.Source, NavigationMode.Back, entry.Page));
        }

        public void GoForward()
        {
            throw new InvalidOperationException("Cannot go forward when CanGoForward is false.");
        }

        /// <summary>
        /// Does nothing here, so a completion already queued by Navigate or GoBack still runs and
        /// NavigationStopped is not raised. On the platform, StopLoading halts a pending
        /// navigation.
        /// </summary>
        public void StopLoading()
        {
        }

        public JournalEntry RemoveBackEntry()
        {
            if (_back.Count == 0) return null;
            var entry = _back[_back.Count - 1];
            _back.RemoveAt(_back.Count - 1);
            return entry;
        }

        private bool RaiseNavigating(Uri uri, NavigationMode mode)
        {
            var args = new NavigatingCancelEventArgs(uri, mode);
            var page = Content as Page;
            if (page != null) page.NavigatingFrom(args);
            var handler = Navigating;
            if (handler != null) handler(this, args);
            if (!args.Cancel) return true;
            var stopped = NavigationStopped;
            if (stopped != null) stopped(this, new NavigationEventArgs(null, uri) { NavigationMode = mode });
            return false;
        }

        private void Complete(Uri uri, NavigationMode mode, Page page)
        {
            try
            {
                page = page ?? CreatePage(uri);
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                var failed = new NavigationFailedEventArgs(uri, e);
                var handler = NavigationFailed;
                if (handler != null) handler(this, failed);
                if (failed.Handled) return;
                ExceptionDispatchInfo.Capture(e).Throw();
            }
            var old = Content as Page;
            var args = new NavigationEventArgs(page, uri) { NavigationMode = mode };
            if (old != null)
            {
                old.NavigatedFrom(args);
                if (mode == NavigationMode.New) _back.Add(new JournalEntry { Source = CurrentSource, Page = old });
            }
            if (page.NavigationContext == null) page.NavigationContext = new NavigationContext(Query(uri));
            page.NavigationService = _service;
            CurrentSource = uri;
            Content = page;
            RaiseNavigated(args);
            page.NavigatedTo(args);
        }

        internal void RaiseNavigated(NavigationEventArgs args)
        {
            var navigated = Navigated;
            if (navigated != null) navigated(this, args);
        }

        /// <summary>The page leaves the screen for the phone (the app is suspended).</summary>
        internal void Leave()
        {
            var external = new Uri("app://external/");
            var args = new NavigatingCancelEventArgs(external, NavigationMode.New) { IsCancelable = false };
            var page = Content as Page;
            if (page != null) page.NavigatingFrom(args);
            var handler = Navigating;
            if (handler != null) handler(this, args);
            var left = new NavigationEventArgs(null, external) { NavigationMode = NavigationMode.New, IsNavigationInitiator = false };
            if (page != null) page.NavigatedFrom(left);
        }

        /// <summary>The app is back: the page it left is navigated to again.</summary>
        internal void Return()
        {
            var page = Content as Page;
            if (page == null) return;
            var args = new NavigationEventArgs(page, CurrentSource) { NavigationMode = NavigationMode.Back, IsNavigationInitiator = false };
            RaiseNavigated(args);
            page.NavigatedTo(args);
        }

        private static Page CreatePage(Uri uri)
        {
            Assembly assembly;
            string path;
            var stream = Application.Open(uri, out assembly, out path);
            if (stream == null) throw new InvalidOperationException("No XAML was found at the location '" + uri + "'.");
            string className;
            using (stream) className = XDocument.Load(stream).Root.Attribute(XamlLoader.X + "Class").Value;
            return (Page)Activator.CreateInstance(assembly.GetType(className, true));
        }

        internal static IDictionary<string, string> Query(Uri uri)
        {
            var result = new Dictionary<string, string>();
            var s = uri.OriginalString;
            var q = s.IndexOf('?');
            if (q < 0) return result;
            foreach (var pair in s.Substring(q + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                var key = eq < 0 ? pair : pair.Substring(0, eq);
                result[Uri.UnescapeDataString(key)] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return result;
        }
    }
}
