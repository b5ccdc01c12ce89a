// Stand-in for the Windows Phone SDK's System.Windows dependency property system
// (DependencyObject, DependencyProperty, PropertyMetadata) and its small value types and enums.
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public partial class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();
        internal Dictionary<DependencyProperty, BindingExpression> Bindings;

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.StartUiThread(); }
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (_values.TryGetValue(dp, out value)) return value;
            return GetInheritedOrDefault(dp);
        }

        internal virtual object GetInheritedOrDefault(DependencyProperty dp)
        {
            return dp.GetMetadata(GetType()).DefaultValue;
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : DependencyProperty.UnsetValue;
        }

        internal bool HasLocalValue(DependencyProperty dp)
        {
            return _values.ContainsKey(dp);
        }

        /// <summary>
        /// This stub neither checks the value against PropertyType nor removes a binding on this
        /// property. Silverlight and WPF reject a value of the wrong type, and a local SetValue
        /// there replaces a OneWay binding. Here the binding stays and can overwrite the value on
        /// its next refresh.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            var old = GetValue(dp);
            _values[dp] = value;
            Changed(dp, old, value);
        }

        public void ClearValue(DependencyProperty dp)
        {
            var old = GetValue(dp);
            _values.Remove(dp);
            Changed(dp, old, GetValue(dp));
        }

        internal void Changed(DependencyProperty dp, object old, object value)
        {
            if (Equals(old, value)) return;
            var args = new DependencyPropertyChangedEventArgs(dp, old, value);
            OnPropertyChanged(args);
            var callback = dp.GetMetadata(GetType()).PropertyChangedCallback;
            if (callback != null) callback(this, args);
            BindingExpression binding;
            if (Bindings != null && Bindings.TryGetValue(dp, out binding)) binding.TargetChanged(value);
        }

        internal virtual void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }
    }

    public sealed partial class DependencyProperty
    {
        private static readonly Dictionary<string, DependencyProperty> _all = new Dictionary<string, DependencyProperty>();
        private PropertyMetadata _metadata;

        public static readonly object UnsetValue = new object();

        public string Name { get; private set; }

        public Type PropertyType { get; private set; }

        public Type OwnerType { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            var dp = new DependencyProperty { Name = name, PropertyType = propertyType, OwnerType = ownerType, _metadata = typeMetadata ?? new PropertyMetadata(null) };
            if (dp._metadata.DefaultValue == null && propertyType.IsValueType) dp._metadata.DefaultValue = Activator.CreateInstance(propertyType);
            lock (_all) _all[ownerType.FullName + "." + name] = dp;
            return dp;
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }

        public PropertyMetadata GetMetadata(Type forType)
        {
            return _metadata;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public partial class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null)
        {
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) : this(null, propertyChangedCallback)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; set; }

        public PropertyChangedCallback PropertyChangedCallback { get; set; }
    }

    public partial class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public partial class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public enum Visibility { Visible, Collapsed }

    public enum HorizontalAlignment { Left, Center, Right, Stretch }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public enum TextWrapping { NoWrap, Wrap }

    public partial struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        /// <summary>XAML form: "a", "h,v" or "l,t,r,b".</summary>
        public static Thickness Parse(string s)
        {
            var p = Array.ConvertAll(s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries), v => double.Parse(v, CultureInfo.InvariantCulture));
            return p.Length == 1 ? new Thickness(p[0]) : p.Length == 2 ? new Thickness(p[0], p[1], p[0], p[1]) : new Thickness(p[0], p[1], p[2], p[3]);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
        }
    }
}

namespace System.Windows.Markup
{
    /// <summary>Names the property that an element's XAML content sets.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed partial class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
