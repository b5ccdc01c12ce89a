// Stand-in for the Windows Phone SDK's System.Windows element base classes (UIElement,
// FrameworkElement), ResourceDictionary, DataTemplate and System.Windows.Media.VisualTreeHelper.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    public partial class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), null);
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));

        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }

        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }

        /// <summary>
        /// Nothing in this stub raises Tap, Hold or MouseLeftButtonUp, while the SDK raises them
        /// from touch input.
        /// </summary>
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> Hold;
        public event MouseButtonEventHandler MouseLeftButtonUp;
    }

    public partial class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), null);
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        private DependencyObject _parent;
        private ResourceDictionary _resources;
        internal bool IsLoadedInTree;
        internal Dictionary<string, object> NameScope;

        public FrameworkElement()
        {
            Width = Height = double.NaN;
        }

        public object DataContext { get { return GetValue(DataContextProperty); } set { SetValue(DataContextProperty, value); } }

        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }

        public object Tag { get { return GetValue(TagProperty); } set { SetValue(TagProperty, value); } }

        public DependencyObject Parent
        {
            get { return _parent; }
        }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        /// <summary>
        /// These layout values are plain properties with no registered dependency property, so they
        /// cannot be bound, styled or watched for change, unlike the SDK's WidthProperty,
        /// MarginProperty and the rest. HorizontalAlignment and VerticalAlignment also start at
        /// Left and Top, the first enum members, whereas the SDK's default for both is Stretch.
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        /// <summary>Raised when the DataContext this element sees changes, set here or inherited.</summary>
        public event DependencyPropertyChangedEventHandler DataContextChanged;

        /// <summary>Finds a named element in the XAML name scope this element belongs to.</summary>
        public object FindName(string name)
        {
            for (var e = this; e != null; e = e._parent as FrameworkElement)
            {
                var scope = e.NameScope;
                object found;
                if (scope != null && scope.TryGetValue(name, out found)) return found;
            }
            return null;
        }

        public BindingExpressionBase SetBinding(DependencyProperty dp, Binding binding)
        {
            return BindingOperations.SetBinding(this, dp, binding);
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            BindingExpression binding = null;
            if (Bindings != null) Bindings.TryGetValue(dp, out binding);
            return binding;
        }

        /// <summary>The elements this one holds (panel children, content, items).</summary>
        internal virtual IEnumerable<DependencyObject> LogicalChildren
        {
            get { return Enumerable.Empty<DependencyObject>(); }
        }

        internal override object GetInheritedOrDefault(DependencyProperty dp)
        {
            var parent = _parent as FrameworkElement;
            if (dp == DataContextProperty && parent != null) return parent.GetValue(dp);
            return base.GetInheritedOrDefault(dp);
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property != DataContextProperty) return;
            if (Bindings != null)
                foreach (var b in Bindings.Values.ToList())
                    b.Refresh();
            var handler = DataContextChanged;
            if (handler != null) handler(this, e);
            foreach (var child in LogicalChildren.OfType<FrameworkElement>())
                if (!child.HasLocalValue(DataContextProperty))
                    child.Changed(DataContextProperty, e.OldValue, e.NewValue);
        }

        /// <summary>Called by containers when they take or drop the element.</summary>
        internal static void Adopt(DependencyObject parent, object child, bool add)
        {
            var element = child as FrameworkElement;
            if (element == null) return;
            var old = element.DataContext;
            if (add) element._parent = parent;
            else if (element._parent == parent) element._parent = null;
            else return;
            if (!element.HasLocalValue(DataContextProperty)) element.Changed(DataContextProperty, old, element.DataContext);
            var parentElement = parent as FrameworkElement;
            element.SetLoaded(add && parentElement != null && parentElement.IsLoadedInTree);
        }

        /// <summary>Marks the subtree (un)loaded and raises Loaded/Unloaded on the UI thread.</summary>
        internal void SetLoaded(bool loaded)
        {
            if (IsLoadedInTree == loaded) return;
            var changed = new List<FrameworkElement>();
            Mark(this, loaded, changed);
            Dispatcher.BeginInvoke(() =>
            {
                foreach (var e in changed)
                {
                    var handler = loaded ? e.Loaded : e.Unloaded;
                    if (handler != null && e.IsLoadedInTree == loaded) handler(e, new RoutedEventArgs { OriginalSource = e });
                }
            });
        }

        private static void Mark(FrameworkElement e, bool loaded, List<FrameworkElement> changed)
        {
            if (e.IsLoadedInTree == loaded) return;
            e.IsLoadedInTree = loaded;
            changed.Add(e);
            foreach (var child in e.LogicalChildren.OfType<FrameworkElement>())
                Mark(child, loaded, changed);
        }
    }

    /// <summary>A dictionary of resources; a missing key gives null, merged dictionaries are searched.</summary>
    public partial class ResourceDictionary : Dictionary<object, object>
    {
        private readonly Collection<ResourceDictionary> _merged = new Collection<ResourceDictionary>();

        public Collection<ResourceDictionary> MergedDictionaries
        {
            get { return _merged; }
        }

        public new object this[object key]
        {
            get
            {
                object value;
                if (TryGetValue(key, out value)) return value;
                return _merged.Reverse().Select(d => d[key]).FirstOrDefault(v => v != null);
            }
            set { base[key] = value; }
        }

        public bool Contains(object key)
        {
            return this[key] != null;
        }
    }

    /// <summary>Keeps its XAML; LoadContent builds a new tree from it each time.</summary>
    public abstract partial class FrameworkTemplate : DependencyObject
    {
        internal XElement Xaml;
    }

    public partial class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent()
        {
            return Xaml == null ? null : XamlLoader.LoadTemplate(Xaml);
        }
    }
}

namespace System.Windows.Media
{
    public static partial class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            var element = reference as FrameworkElement;
            return element == null ? null : element.Parent;
        }

        /// <summary>
        /// Counts and indexes the logical children (panel children, content, items), not the visual
        /// tree. In the SDK, a templated control's visual children are its template parts.
        /// </summary>
        public static int GetChildrenCount(DependencyObject reference)
        {
            var element = reference as FrameworkElement;
            return element == null ? 0 : element.LogicalChildren.Count();
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((FrameworkElement)reference).LogicalChildren.ElementAt(childIndex);
        }
    }
}
