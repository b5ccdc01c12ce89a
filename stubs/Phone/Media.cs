// Stand-in for the Windows Phone SDK's System.Windows.Media (brushes, colors),
// .Media.Imaging (BitmapImage), .Media.Animation (Storyboard) and the System.Windows.Ink namespace.
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public partial struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        /// <summary>XAML form: "#AARRGGBB", "#RRGGBB" or a name from Colors.</summary>
        public static Color Parse(string s)
        {
            if (!s.StartsWith("#"))
                return (Color)typeof(Colors).GetProperty(s, Reflection.BindingFlags.Public | Reflection.BindingFlags.Static | Reflection.BindingFlags.IgnoreCase).GetValue(null, null);
            var v = uint.Parse(s.Substring(1), NumberStyles.HexNumber);
            if (s.Length == 7) v |= 0xFF000000;
            return FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public static partial class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public abstract partial class Brush : DependencyObject
    {
        /// <summary>
        /// Starts at 0 here, unlike Silverlight, where a brush's Opacity defaults to 1.
        /// </summary>
        public double Opacity { get; set; }
    }

    public partial class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        /// <summary>XAML form of a brush attribute: a color.</summary>
        public static SolidColorBrush Parse(string s)
        {
            return new SolidColorBrush(Color.Parse(s));
        }
    }

    public abstract partial class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract partial class BitmapSource : ImageSource
    {
        /// <summary>The bytes the image was set from.</summary>
        internal byte[] Data;

        /// <summary>
        /// Only copies the stream's bytes into Data. Unlike the platform, the image is not decoded,
        /// so no pixel size or decoding failure comes from it.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            var copy = new MemoryStream();
            streamSource.CopyTo(copy);
            Data = copy.ToArray();
        }
    }

    public partial class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        public override string ToString()
        {
            return UriSource == null ? base.ToString() : UriSource.ToString();
        }
    }
}

namespace System.Windows.Media.Animation
{
    public partial struct Duration
    {
        public Duration(TimeSpan timeSpan) : this()
        {
            TimeSpan = timeSpan;
            HasTimeSpan = true;
        }

        public TimeSpan TimeSpan { get; private set; }

        public bool HasTimeSpan { get; private set; }

        public static Duration Parse(string s)
        {
            // Automatic and Forever both give a Duration without a time span here, while the
            // platform keeps them as two distinct values.
            return s == "Automatic" || s == "Forever" ? new Duration() : new Duration(TimeSpan.Parse(s, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>Animations are kept but not run: Begin ends at once and raises Completed.</summary>
    public abstract partial class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
        public TimeSpan? BeginTime { get; set; }
        public bool AutoReverse { get; set; }

        public event EventHandler Completed;

        internal void RaiseCompleted()
        {
            var handler = Completed;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }

    public partial class TimelineCollection : Collection<Timeline>
    {
    }

    [ContentProperty("Children")]
    public sealed partial class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);
        private readonly TimelineCollection _children = new TimelineCollection();

        public TimelineCollection Children
        {
            get { return _children; }
        }

        public static void SetTargetName(Timeline element, string name) { element.SetValue(TargetNameProperty, name); }
        public static string GetTargetName(Timeline element) { return (string)element.GetValue(TargetNameProperty); }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.SetValue(TargetPropertyProperty, path); }
        public static PropertyPath GetTargetProperty(Timeline element) { return (PropertyPath)element.GetValue(TargetPropertyProperty); }

        public void Begin()
        {
            // Only the storyboard's own Completed is posted, so it fires after Begin returns.
            // Unlike the platform, the children's Completed events are never raised.
            Dispatcher.BeginInvoke(RaiseCompleted);
        }

        public void Stop()
        {
        }
    }

    public partial class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }
    }
}

namespace System.Windows.Ink
{
    /// <summary>Ink is not used; the views' usings name the namespace.</summary>
    public partial class Stroke : DependencyObject
    {
    }
}
