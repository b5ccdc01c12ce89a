// Stand-in for the Windows Phone SDK's System.Windows.Data (Binding, BindingOperations,
// IValueConverter) and System.Windows.PropertyPath: a binding follows a property path from its
// source (or the DataContext), listens to INotifyPropertyChanged, and writes back when TwoWay.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace System.Windows
{
    public partial class PropertyPath
    {
        /// <summary>
        /// The path parameters are ignored here, unlike Silverlight, where they fill indexed
        /// placeholders such as "(0)" in the path.
        /// </summary>
        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public override string ToString()
        {
            return Path;
        }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }

    public enum UpdateSourceTrigger { Default, PropertyChanged, Explicit }

    public abstract partial class BindingBase
    {
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
        public string StringFormat { get; set; }
    }

    public partial class Binding : BindingBase
    {
        public Binding()
        {
            Mode = BindingMode.OneWay;
        }

        public Binding(string path) : this()
        {
            Path = new PropertyPath(path ?? "");
        }

        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public string ElementName { get; set; }
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public CultureInfo ConverterCulture { get; set; }
        public UpdateSourceTrigger UpdateSourceTrigger { get; set; }
        public bool ValidatesOnExceptions { get; set; }
        public bool ValidatesOnDataErrors { get; set; }
        public bool ValidatesOnNotifyDataErrors { get; set; }
        public bool NotifyOnValidationError { get; set; }
    }

    public abstract partial class BindingExpressionBase
    {
    }

    public partial class BindingExpression : BindingExpressionBase
    {
        private readonly DependencyObject _target;
        private readonly DependencyProperty _property;
        private readonly List<INotifyPropertyChanged> _listening = new List<INotifyPropertyChanged>();
        private object _leaf;
        private PropertyInfo _leafProperty;
        private bool _updating;

        internal BindingExpression(DependencyObject target, DependencyProperty property, Binding binding)
        {
            _target = target;
            _property = property;
            ParentBinding = binding;
        }

        public Binding ParentBinding { get; private set; }

        public object DataItem { get; private set; }

        /// <summary>Writes the target's value to the source (what TwoWay does on every change).</summary>
        public void UpdateSource()
        {
            if (_leafProperty == null || !_leafProperty.CanWrite) return;
            var value = _target.GetValue(_property);
            if (ParentBinding.Converter != null)
                value = ParentBinding.Converter.ConvertBack(value, _leafProperty.PropertyType, ParentBinding.ConverterParameter, ParentBinding.ConverterCulture ?? CultureInfo.CurrentCulture);
            _updating = true;
            // This stub does not act on ValidatesOnExceptions or NotifyOnValidationError: an
            // exception from the source setter reaches the caller. Silverlight instead catches it
            // and reports a validation error when ValidatesOnExceptions is set.
            try { _leafProperty.SetValue(_leaf, value, null); }
            finally { _updating = false; }
        }

        internal void TargetChanged(object value)
        {
            // UpdateSourceTrigger is ignored: every target change in TwoWay mode writes back at
            // once. In Silverlight, Explicit waits for an UpdateSource call, and a TextBox's Text
            // writes back by default only when the box loses focus.
            if (!_updating && ParentBinding.Mode == BindingMode.TwoWay) UpdateSource();
        }

        internal void Detach()
        {
            foreach (var n in _listening) n.PropertyChanged -= SourceChanged;
            _listening.Clear();
        }

        /// <summary>Reads the path from the source again and sets the target.</summary>
        internal void Refresh()
        {
            Detach();
            var b = ParentBinding;
            object source = b.Source;
            var element = _target as FrameworkElement;
            if (source == null && b.ElementName != null && element != null) source = element.FindName(b.ElementName);
            else if (source == null && element != null)
                source = _property == FrameworkElement.DataContextProperty
                    ? (element.Parent is FrameworkElement ? ((FrameworkElement)element.Parent).DataContext : null)
                    : element.DataContext;
            DataItem = source;
            var value = source;
            _leaf = null;
            _leafProperty = null;
            var parts = b.Path == null ? new string[0] : b.Path.Path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                if (value == null) break;
                var notify = value as INotifyPropertyChanged;
                if (notify != null && b.Mode != BindingMode.OneTime)
                {
                    notify.PropertyChanged += SourceChanged;
                    _listening.Add(notify);
                }
                _leaf = value;
                _leafProperty = value.GetType().GetProperties().FirstOrDefault(p => p.Name == part && p.GetIndexParameters().Length == 0);
                // A path step that names no property gives null. FallbackValue is never used in
                // this stub, unlike Silverlight, which shows FallbackValue when the path cannot be
                // resolved.
                value = _leafProperty == null ? null : _leafProperty.GetValue(value, null);
            }
            if (b.Converter != null)
                value = b.Converter.Convert(value, _property.PropertyType, b.ConverterParameter, b.ConverterCulture ?? CultureInfo.CurrentCulture);
            else if (value == null && b.TargetNullValue != null) value = b.TargetNullValue;
            if (b.StringFormat != null && value != null) value = string.Format(b.StringFormat, value);
            if (value != null && _property.PropertyType == typeof(string) && !(value is string)) value = value.ToString();
            else if (value == null && _property.PropertyType.IsValueType) value = _property.GetMetadata(_property.OwnerType).DefaultValue;
            else if (value is IConvertible && _property.PropertyType.IsPrimitive) value = System.Convert.ChangeType(value, _property.PropertyType, CultureInfo.InvariantCulture);
            _updating = true;
            try { _target.SetValue(_property, value); }
            finally { _updating = false; }
        }

        private void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || ParentBinding.Path.Path.Split('.').Contains(e.PropertyName))
                Refresh();
        }
    }

    public static partial class BindingOperations
    {
        public static BindingExpressionBase SetBinding(DependencyObject target, DependencyProperty dp, BindingBase binding)
        {
            if (target.Bindings == null) target.Bindings = new Dictionary<DependencyProperty, BindingExpression>();
            BindingExpression old;
            if (target.Bindings.TryGetValue(dp, out old)) old.Detach();
            var expression = new BindingExpression(target, dp, (Binding)binding);
            target.Bindings[dp] = expression;
            expression.Refresh();
            return expression;
        }
    }
}
