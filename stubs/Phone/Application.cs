// Stand-in for the Windows Phone SDK's System.Windows.Application (with its resources and the
// app's content files), System.Windows.Resources.StreamResourceInfo and System.Windows.MessageBox.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public partial class StartupEventArgs : EventArgs
    {
        public IDictionary<string, string> InitParams { get; internal set; }
    }

    public partial class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }

    public partial class Application
    {
        private static Application _current;
        private UIElement _rootVisual;
        private readonly IList _lifetimeObjects = new List<object>();

        public Application()
        {
            _current = this;
            PhoneApplicationService.Current = null;
            PhoneApplicationFrame.First = null;
            Resources = new ResourceDictionary();
            // This stub fixes the theme to dark, with one accent color and only these seven keys,
            // unlike the phone, which supplies many more theme resources and follows the theme and
            // accent the user picked in settings.
            var theme = new ResourceDictionary();
            theme["PhoneDarkThemeVisibility"] = Visibility.Visible;
            theme["PhoneLightThemeVisibility"] = Visibility.Collapsed;
            theme["PhoneForegroundBrush"] = new SolidColorBrush(Colors.White);
            theme["PhoneBackgroundBrush"] = new SolidColorBrush(Colors.Black);
            theme["PhoneDisabledBrush"] = new SolidColorBrush(Color.FromArgb(0x66, 255, 255, 255));
            theme["PhoneSubtleBrush"] = new SolidColorBrush(Color.FromArgb(0x99, 255, 255, 255));
            theme["PhoneAccentBrush"] = new SolidColorBrush(Color.FromArgb(255, 0x1B, 0xA1, 0xE2));
            Resources.MergedDictionaries.Add(theme);
        }

        public static Application Current
        {
            get { return _current; }
        }

        public ResourceDictionary Resources { get; set; }

        public IList ApplicationLifetimeObjects
        {
            get { return _lifetimeObjects; }
        }

        /// <summary>What the phone shows; setting it shows (loads) the element.</summary>
        public UIElement RootVisual
        {
            get { return _rootVisual; }
            set
            {
                _rootVisual = value;
                var element = value as FrameworkElement;
                if (element != null) element.SetLoaded(true);
            }
        }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            var handler = UnhandledException;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Reads a content file of the app: "/Asm;component/path" from that assembly's resources,
        /// else "path" from the files beside the app, else from the app assembly's resources.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            // A null uriResource fails with a NullReferenceException in Open in this stub, unlike
            // the SDK's method, which throws ArgumentNullException.
            Assembly assembly;
            string path;
            var stream = Open(uriResource, out assembly, out path);
            return stream == null ? null : new StreamResourceInfo(stream, null);
        }

        internal static Stream Open(Uri uri, out Assembly assembly, out string path)
        {
            path = uri.OriginalString;
            var query = path.IndexOf('?');
            if (query >= 0) path = path.Substring(0, query);
            var component = path.IndexOf(";component/", StringComparison.Ordinal);
            if (component >= 0)
            {
                assembly = FindAssembly(path.Substring(0, component).TrimStart('/'));
                path = path.Substring(component + ";component/".Length);
                return assembly == null ? null : assembly.GetManifestResourceStream(path);
            }
            path = path.TrimStart('/');
            assembly = _current != null ? _current.GetType().Assembly : Assembly.GetEntryAssembly();
            var dirs = new List<string> { AppDomain.CurrentDomain.BaseDirectory };
            if (assembly != null && !string.IsNullOrEmpty(assembly.Location)) dirs.Insert(0, Path.GetDirectoryName(assembly.Location));
            foreach (var dir in dirs)
            {
                var file = Path.Combine(dir, path);
                // A package resource holds no file open: the app may leave it undisposed.
                if (File.Exists(file)) return new MemoryStream(File.ReadAllBytes(file));
            }
            return assembly == null ? null : assembly.GetManifestResourceStream(path);
        }

        internal static Assembly FindAssembly(string name)
        {
            var found = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (found != null) return found;
            try { return Assembly.Load(name); }
            catch (IOException) { return null; }
        }

        /// <summary>Builds component from the XAML at resourceLocator (what InitializeComponent calls).</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Assembly assembly;
            string path;
            var stream = Open(resourceLocator, out assembly, out path);
            if (stream == null) throw new InvalidOperationException("No XAML was found at the location '" + resourceLocator + "'.");
            using (stream) XamlLoader.Load(component, XDocument.Load(stream).Root);
        }

        /// <summary>The manifest's default page, e.g. "/MainPage.xaml".</summary>
        internal static string DefaultPage()
        {
            var manifest = GetResourceStream(new Uri("WMAppManifest.xml", UriKind.Relative));
            if (manifest == null) throw new InvalidOperationException("The app has no WMAppManifest.xml.");
            using (var stream = manifest.Stream)
                return "/" + XDocument.Load(stream).Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value;
        }

        /// <summary>
        /// Stand-in helper: starts the app as the phone does, on the UI thread (started if need be):
        /// creates it, raises Startup and Launching, then navigates the root frame to launchUri (a
        /// tile's or hub item's link) or the manifest's default page. Returns when that is done.
        /// </summary>
        public static Application Start(Func<Application> create, Uri launchUri = null)
        {
            // The phone gives the app's isolated store (the folder isostore:) these folders.
            Directory.CreateDirectory("isostore:/Shared/Media");
            Directory.CreateDirectory("isostore:/Shared/ShellContent");
            return Dispatcher.StartUiThread().Invoke(() =>
            {
                var app = create();
                if (PhoneApplicationService.Current == null) new PhoneApplicationService();
                var startup = app.Startup;
                if (startup != null) startup(app, new StartupEventArgs { InitParams = new Dictionary<string, string>() });
                PhoneApplicationService.Current.RaiseLaunching();
                var frame = app.RootVisual as PhoneApplicationFrame ?? PhoneApplicationFrame.First;
                frame.SetLoaded(true);
                frame.Navigate(launchUri ?? new Uri(DefaultPage(), UriKind.Relative));
                return app;
            });
        }

        internal void RaiseExit()
        {
            var handler = Exit;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }

    public enum MessageBoxButton { OK = 0, OKCancel = 1 }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public static partial class MessageBox
    {
        /// <summary>
        /// Stand-in hook: the user's answer to (text, caption, buttons), called on the thread that
        /// shows the box, which waits for it. Unset, the box is answered OK.
        /// </summary>
        public static Func<string, string, MessageBoxButton, MessageBoxResult> Answer;

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            var ui = Deployment.Current.Dispatcher;
            var onUi = ui.CheckAccess();
            if (onUi) ui.WaitingForUser(1);
            try
            {
                var answer = Answer;
                return answer == null ? MessageBoxResult.OK : answer(messageBoxText, caption, button);
            }
            finally
            {
                if (onUi) ui.WaitingForUser(-1);
            }
        }
    }
}

namespace System.Windows.Resources
{
    public partial class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            Stream = stream;
            ContentType = contentType;
        }

        public Stream Stream { get; private set; }

        public string ContentType { get; private set; }
    }
}
