// Stand-in for the phone itself: starts the app as the phone does and plays the user's lines
// (see DESIGN.md, "The start: the host shell"). Run returns the lines a command printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Devices;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Telerik.Windows.Controls;

namespace PhoneHost
{
    public class Shell
    {
        private readonly List<string> _output = new List<string>();
        private readonly SemaphoreSlim _answered = new SemaphoreSlim(0);
        private volatile bool _asking;
        private string _message;
        private MessageBoxResult _answer;
        private Dispatcher _ui;
        private PhoneApplicationFrame _frame;
        private string _progress;
        private object _dialog;
        private Exception _lastError;

        /// <summary>Longest wait for the app's work to settle after a command.</summary>
        public TimeSpan Settle = TimeSpan.FromSeconds(30);

        /// <summary>True once the app has closed (quit, or back from its first page).</summary>
        public bool Closed { get; private set; }

        /// <summary>Makes dataDir the working directory and starts the app there, from launchUri if given.</summary>
        public IList<string> Start(string dataDir, string launchUri = null)
        {
            Directory.CreateDirectory(dataDir);
            Directory.SetCurrentDirectory(dataDir);
            _ui = Dispatcher.StartUiThread();
            Dispatcher.Fault = Error;
            MessageBox.Answer = Ask;
            return Do(() => Application.Start(() =>
            {
                var app = new Fensalix.App.App();
                app.UnhandledException += (s, e) => Error(e.ExceptionObject);
                app.Startup += (s, e) => Hook(PhoneApplicationFrame.Root);
                return app;
            }, launchUri == null ? null : new Uri(launchUri, UriKind.RelativeOrAbsolute)), true);
        }

        /// <summary>Runs one line of the user's (see DESIGN.md) and returns what it printed.</summary>
        public IList<string> Run(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return new List<string>();
            var arg = words.Length > 1 ? words[1] : null;
            var rest = words.Length > 2 ? words[2] : null;
            switch (words[0])
            {
                case "ok": return Answer(MessageBoxResult.OK);
                case "cancel": return Answer(MessageBoxResult.Cancel);
                case "wait": return Do(() => Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg, CultureInfo.InvariantCulture))), false);
                case "tiles": return Do(() => { foreach (var t in ShellTile.ActiveTiles) Print("tile: " + t.NavigationUri.OriginalString + " | " + t.TileData.Title + " | " + t.TileData.BackTitle + " | " + t.TileData.BackContent + " | " + t.TileData.BackgroundImage); }, false);
                case "hub": return Do(Hub, false);
                case "player": return Do(Player, false);
                case "quit": return Quit();
            }
            if (_asking && words[0] != "show")
            {
                Print("message: " + _message);
                Print("error: a message box is open: answer ok or cancel");
                return Take();
            }
            Action command;
            switch (words[0])
            {
                case "show": command = Show; break;
                case "pivot": command = () => Pivot(words.Length > 2 ? arg + " " + rest : arg); break;
                case "type": command = () => Type(arg, rest ?? ""); break;
                case "tap": command = () => Tap(arg, rest); break;
                case "select": command = () => Select(arg, rest); break;
                case "jump": command = () => Jump(arg, rest); break;
                case "back": command = () => { if (!_frame.PressBackKey()) Closed = true; }; break;
                case "suspend": command = () => PhoneApplicationService.Current.Suspend(); break;
                case "resume": command = () => PhoneApplicationService.Current.Resume(); break;
                default: Print("error: unknown command: " + words[0]); return Take();
            }
            // The screen stays readable behind a message box, whose wait holds the UI thread.
            return Do(command, words[0] != "show" || !_asking);
        }

        private void Hook(PhoneApplicationFrame frame)
        {
            _frame = frame;
            _frame.Navigated += (s, e) => Print("page: " + e.Uri.OriginalString);
        }

        /// <summary>Runs the command (on the UI thread if asked), then waits for the app to settle.</summary>
        private IList<string> Do(Action command, bool onUi)
        {
            var busy = PoolBusy();
            var done = new ManualResetEventSlim();
            Action run = () =>
            {
                try { command(); }
                catch (Exception e) { Print("error: " + Describe(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e)); }
                finally { done.Set(); }
            };
            if (onUi) _ui.BeginInvoke(run);
            else run();
            // A message box the command shows keeps it running until the next line answers it.
            while (!done.Wait(20) && !_asking) { }
            WaitSettled(busy);
            return Take();
        }

        /// <summary>Until the UI thread, the player and the background work the command began are idle, or a message box waits.</summary>
        private void WaitSettled(int busy)
        {
            var end = DateTime.UtcNow + Settle;
            var calm = 0;
            while (!_asking && calm < 2 && DateTime.UtcNow < end)
            {
                var idle = _ui.WaitIdle(TimeSpan.FromMilliseconds(50)) && BackgroundAudioPlayer.WaitIdle(TimeSpan.Zero) && PoolBusy() <= busy;
                calm = idle ? calm + 1 : 0;
                if (idle) Thread.Sleep(20);
                Poll();
            }
            Poll();
        }

        private static int PoolBusy()
        {
            int free, io, max;
            ThreadPool.GetAvailableThreads(out free, out io);
            ThreadPool.GetMaxThreads(out max, out io);
            return max - free;
        }

        /// <summary>Prints what changed on screen outside navigation: the tray's progress text, the dialog.</summary>
        private void Poll()
        {
            try
            {
                var page = _frame == null ? null : _frame.Content as PhoneApplicationPage;
                var indicator = page == null ? null : SystemTray.GetProgressIndicator(page);
                var text = indicator != null && indicator.IsVisible ? indicator.Text : null;
                if (text != _progress && !string.IsNullOrEmpty(text)) Print("progress: " + text);
                _progress = text;
                var dialog = Dialog();
                if (dialog != _dialog) Print("dialog: " + (dialog == null ? "closed" : Name(dialog)));
                _dialog = dialog;
            }
            catch (Exception)
            {
                // A list changed while read; the next poll sees it.
            }
        }

        private MessageBoxResult Ask(string text, string caption, MessageBoxButton button)
        {
            _message = (string.IsNullOrEmpty(caption) ? "" : caption + ": ") + text.Replace("\r", "").Replace("\n", " ") + (button == MessageBoxButton.OKCancel ? " [ok/cancel]" : " [ok]");
            Print("message: " + _message);
            _asking = true;
            _answered.Wait();
            return _answer;
        }

        private IList<string> Answer(MessageBoxResult result)
        {
            if (!_asking)
            {
                Print("error: no message box is open");
                return Take();
            }
            return Do(() =>
            {
                _answer = result;
                _asking = false;
                _answered.Release();
            }, false);
        }

        private IList<string> Quit()
        {
            var output = _asking ? Answer(MessageBoxResult.Cancel).ToList() : new List<string>();
            output.AddRange(Closed ? Take() : Do(() => PhoneApplicationService.Current.Close(), true));
            Closed = true;
            RadWindow.OpenWindows.Clear();
            return output;
        }

        private void Hub()
        {
            var hub = MediaHistory.Instance;
            if (hub.NowPlaying != null) Print("hub: now playing: " + hub.NowPlaying.Title + " | " + hub.NowPlaying.NavigationUri.OriginalString);
            foreach (var item in hub.History) Print("hub: " + item.Title + " | " + item.NavigationUri.OriginalString);
        }

        private void Player()
        {
            var player = BackgroundAudioPlayer.Instance;
            var track = player.Track;
            Print("player: " + player.PlayerState + (track == null ? "" : " | " + track.Title + " | " + track.Artist + " | " + track.Album + " | " + Time(player.Position) + " / " + Time(track.Duration) + " | " + track.Tag));
        }

        private static string Time(TimeSpan t)
        {
            return ((int)t.TotalMinutes).ToString(CultureInfo.InvariantCulture) + ":" + t.Seconds.ToString("00", CultureInfo.InvariantCulture);
        }

        private object Dialog()
        {
            var window = RadWindow.OpenWindows.LastOrDefault();
            var view = window == null ? null : window.Content as FrameworkElement;
            return view == null ? null : view.DataContext ?? view;
        }

        private object PageModel
        {
            get
            {
                var page = _frame.Content as FrameworkElement;
                return page == null ? null : page.DataContext;
            }
        }

        /// <summary>The screens in front: the open dialog's view model, else the page's active pivot item, then the page's.</summary>
        private IEnumerable<object> Screens()
        {
            var dialog = Dialog();
            if (dialog != null) return new[] { dialog };
            var page = PageModel;
            var active = Get(page, "ActiveItem");
            return active == null ? new[] { page } : new[] { active, page };
        }

        private void Show()
        {
            var screen = Screens().First();
            var prefix = Dialog() != null ? "dialog: " : "page: ";
            var header = Dialog() != null ? Name(screen) : _frame.CurrentSource.OriginalString;
            var tabs = Get(PageModel, "Items") as IEnumerable;
            if (Dialog() == null && tabs != null)
                foreach (var item in tabs)
                    header += " " + (item == screen ? "[" + Get(item, "DisplayName") + "]" : Get(item, "DisplayName"));
            Print(prefix + header);
            var bar = Dialog() == null ? ((PhoneApplicationPage)_frame.Content).ApplicationBar : null;
            // The app bar: buttons by icon, then menu items by text; "(off)" when disabled.
            if (bar != null) Print("page: ApplicationBar = [" + string.Join(", ", bar.Buttons.Cast<IApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<IApplicationBarMenuItem>())
                .Select(b => (b is IApplicationBarIconButton ? Path.GetFileName(((IApplicationBarIconButton)b).IconUri.OriginalString) : b.Text) + (b.IsEnabled ? "" : " (off)"))) + "]");
            if (screen == null) return;
            foreach (var p in screen.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length > 0 || !Shown(p)) continue;
                object value;
                try { value = p.GetValue(screen, null); }
                catch (Exception e) { Print(prefix + p.Name + " = !" + Describe(e.InnerException ?? e)); continue; }
                var list = value as IEnumerable;
                if (list == null || value is string)
                {
                    Print(prefix + p.Name + " = " + Text(value));
                    continue;
                }
                var items = list.Cast<object>().ToList();
                if (items.All(i => i != null && Simple(i.GetType())))
                {
                    Print(prefix + p.Name + " = [" + string.Join(", ", items.Select(Text)) + "]");
                    continue;
                }
                for (var n = 0; n < items.Count; n++) Print(prefix + p.Name + "[" + (n + 1) + "] = " + Text(items[n]));
            }
        }

        /// <summary>The view model's own state: no services, controls or framework plumbing.</summary>
        private static bool Shown(PropertyInfo p)
        {
            var t = p.PropertyType;
            if (p.Name == "DisplayName") return true;
            if (Stub(p.DeclaringType)) return false;
            if (t.IsEnum || Simple(t)) return true;
            if (t.IsInterface && !typeof(IEnumerable).IsAssignableFrom(t)) return false;
            if (t.IsGenericType && t.GetGenericArguments().Any(a => Stub(a) && !a.IsEnum)) return false;
            return typeof(IEnumerable).IsAssignableFrom(t) || t.Assembly.GetName().Name.StartsWith("Fensalix");
        }

        private static bool Stub(Type t)
        {
            var name = t.Assembly.GetName().Name;
            return name == "Caliburn.Micro" || name == "Microsoft.Phone" || name.StartsWith("Telerik");
        }

        private static bool Simple(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(TimeSpan) || t == typeof(Guid) || t == typeof(Uri);
        }

        /// <summary>A value as one line: simple values as they are, objects as their non-empty simple properties.</summary>
        private static string Text(object value)
        {
            if (value == null) return "null";
            if (Simple(value.GetType())) return Convert.ToString(value, CultureInfo.InvariantCulture);
            var name = Get(value, "DisplayName");
            if (name != null) return name.ToString();
            var parts = value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && Simple(p.PropertyType))
                .Select(p => new { p.Name, Value = p.GetValue(value, null) })
                .Where(p => p.Value != null && !p.Value.Equals(p.Value.GetType().IsValueType ? Activator.CreateInstance(p.Value.GetType()) : ""))
                .Select(p => p.Name + "=" + Convert.ToString(p.Value, CultureInfo.InvariantCulture));
            var text = string.Join("; ", parts);
            return text.Length > 0 ? text : value.GetType().Name;
        }

        private static string Name(object o)
        {
            return o.GetType().Name;
        }

        private void Pivot(string name)
        {
            var page = PageModel;
            var screen = (Get(page, "Items") as IEnumerable ?? new object[0]).Cast<object>().FirstOrDefault(i => Equals(Get(i, "DisplayName"), name));
            if (screen == null) throw new ArgumentException("no pivot item " + name);
            var pivot = Find<Pivot>(page, "Items");
            if (pivot == null) throw new ArgumentException("the page has no pivot");
            pivot.SelectedItem = screen;
        }

        private void Type(string property, string text)
        {
            var box = Screens().Select(s => Find<FrameworkElement>(s, property)).FirstOrDefault(e => e is TextBox || e is PasswordBox);
            if (box is TextBox) ((TextBox)box).Text = text;
            else if (box is PasswordBox) ((PasswordBox)box).Password = text;
            else throw new ArgumentException("no text box for " + property);
        }

        private void Select(string list, string n)
        {
            var screen = Screens().FirstOrDefault(s => Find<FrameworkElement>(s, list) != null);
            var element = screen == null ? null : Find<FrameworkElement>(screen, list);
            var selected = element == null ? null : element.GetType().GetProperty("SelectedItem");
            if (selected == null) throw new ArgumentException("no list " + list);
            selected.SetValue(element, Item(screen, list, n), null);
        }

        private void Jump(string list, string key)
        {
            var jumpList = Screens().Select(s => Find<RadJumpList>(s, list)).FirstOrDefault(l => l != null);
            if (jumpList == null) throw new ArgumentException("no jump list " + list);
            if (!jumpList.TapGroupPickerItem(key)) throw new ArgumentException("no picker item " + key);
            Print("page: top: " + Text(Get(jumpList.TopVisibleItem, "Key") ?? jumpList.TopVisibleItem));
        }

        /// <summary>Item n (from 1) of the list: the items its element shows, else the view model's property.</summary>
        private static object Item(object screen, string list, string n)
        {
            var element = Find<ItemsControl>(screen, list);
            var items = element != null && element.Items.Count > 0 ? element.Items : Get(screen, list) as IEnumerable;
            var all = items == null ? new List<object>() : items.Cast<object>().ToList();
            int i;
            if (!int.TryParse(n, out i) || i < 1 || i > all.Count) throw new ArgumentException(list + " has no item " + n);
            return all[i - 1];
        }

        /// <summary>Taps ACTION: the active pivot item's action, else the app bar's button or menu item for it, else the page's action (on item N of LIST if given).</summary>
        private void Tap(string action, string listAndN)
        {
            object item = null;
            var screens = Screens().ToList();
            // A check box or toggle switch named so toggles as a tap on it would.
            var toggle = listAndN == null ? screens.Select(s => Find<Control>(s, action)).FirstOrDefault(c => c is CheckBox || c is ToggleSwitch) : null;
            if (toggle is CheckBox) typeof(System.Windows.Controls.Primitives.ButtonBase).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(toggle, null);
            else if (toggle != null) ((ToggleSwitch)toggle).IsChecked = ((ToggleSwitch)toggle).IsChecked != true;
            if (toggle != null) return;
            if (listAndN != null)
            {
                var words = listAndN.Split(' ');
                var owner = screens.FirstOrDefault(s => Find<FrameworkElement>(s, words[0]) != null || Get(s, words[0]) is IEnumerable) ?? screens[0];
                item = Item(owner, words[0], words.Length > 1 ? words[1] : "");
            }
            else if (Dialog() == null && !(screens.Count > 1 && screens[0].GetType().GetMethods().Any(m => m.Name == action)))
            {
                var bar = ((PhoneApplicationPage)_frame.Content).ApplicationBar;
                var button = bar == null ? null : bar.Buttons.Cast<object>().Concat(bar.MenuItems.Cast<object>()).FirstOrDefault(b => Equals(Get(b, "Message"), action));
                if (button != null)
                {
                    var enabled = ((IApplicationBarMenuItem)button).IsEnabled;
                    // On the phone, tapping a disabled app bar button does nothing. Here the tap
                    // is reported as an error line instead.
                    if (!enabled) throw new InvalidOperationException(action + " is disabled");
                    button.GetType().GetMethod("PerformClick").Invoke(button, null);
                    return;
                }
            }
            var target = screens.FirstOrDefault(s => s.GetType().GetMethods().Any(m => m.Name == action));
            if (target == null) throw new ArgumentException("no action " + action);
            if (!Caliburn.Micro.Action.Invoke(target, action, View(target), item)) throw new InvalidOperationException(action + " is disabled");
        }

        /// <summary>The element named so in the screen's view (for the page model, the page).</summary>
        private static T Find<T>(object screen, string name) where T : class
        {
            var view = View(screen);
            return view == null ? null : view.FindName(name) as T;
        }

        private static FrameworkElement View(object screen)
        {
            var aware = screen as Caliburn.Micro.IViewAware;
            return aware == null ? null : aware.GetView() as FrameworkElement;
        }

        private static object Get(object o, string property)
        {
            var p = o == null ? null : o.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance);
            return p == null || p.GetIndexParameters().Length > 0 ? null : p.GetValue(o, null);
        }

        private void Error(Exception e)
        {
            if (e == _lastError) return;
            _lastError = e;
            Print("error: " + Describe(e));
        }

        private static string Describe(Exception e)
        {
            return e.GetType().Name + ": " + e.Message.Replace("\r", "").Replace("\n", " ");
        }

        private void Print(string line)
        {
            lock (_output) _output.Add(line);
        }

        private IList<string> Take()
        {
            lock (_output)
            {
                var lines = _output.ToList();
                _output.Clear();
                return lines;
            }
        }
    }
}
