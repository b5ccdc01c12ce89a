// Stand-in for the Windows Phone SDK's System.Windows.Controls and .Controls.Primitives: the
// controls the views declare, with their content/children/items and the events the code takes.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public partial class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }

        public IList RemovedItems { get; private set; }
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public partial class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public partial class Control : FrameworkElement
    {
        /// <summary>
        /// IsEnabled here is only the control's own value; on the phone a control is also disabled
        /// when its parent is.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true, (d, e) => ((Control)d).OnIsEnabledChanged(e)));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), null);

        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }

        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        public bool Focus()
        {
            // Only records the control and always returns true; on the phone Focus returns false
            // when the control cannot take focus, such as when it is disabled.
            FocusManager.Focused = this;
            return true;
        }

        private void OnIsEnabledChanged(DependencyPropertyChangedEventArgs e)
        {
            var handler = IsEnabledChanged;
            if (handler != null) handler(this, e);
        }
    }

    [ContentProperty("Content")]
    public partial class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null, (d, e) => ((ContentControl)d).OnContentChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), null);

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
            Adopt(this, oldContent, false);
            Adopt(this, newContent, true);
        }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return Content is FrameworkElement ? new[] { (DependencyObject)Content } : Enumerable.Empty<DependencyObject>(); }
        }
    }

    [ContentProperty("Content")]
    public partial class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null, (d, e) => { Adopt(d, e.OldValue, false); Adopt(d, e.NewValue, true); }));

        public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return Content is FrameworkElement ? new[] { (DependencyObject)Content } : Enumerable.Empty<DependencyObject>(); }
        }
    }

    /// <summary>Children of a panel; adding sets their parent.</summary>
    public partial class UIElementCollection : Collection<UIElement>
    {
        private readonly DependencyObject _owner;

        internal UIElementCollection(DependencyObject owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            FrameworkElement.Adopt(_owner, item, true);
        }

        protected override void SetItem(int index, UIElement item)
        {
            FrameworkElement.Adopt(_owner, this[index], false);
            base.SetItem(index, item);
            FrameworkElement.Adopt(_owner, item, true);
        }

        protected override void RemoveItem(int index)
        {
            FrameworkElement.Adopt(_owner, this[index], false);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this) FrameworkElement.Adopt(_owner, item, false);
            base.ClearItems();
        }
    }

    [ContentProperty("Children")]
    public abstract partial class Panel : FrameworkElement
    {
        private readonly UIElementCollection _children;

        protected Panel()
        {
            _children = new UIElementCollection(this);
        }

        public UIElementCollection Children
        {
            get { return _children; }
        }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return _children; }
        }
    }

    public partial class Grid : Panel
    {
    }

    public partial class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    [ContentProperty("Child")]
    public partial class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(null, (d, e) => { Adopt(d, e.OldValue, false); Adopt(d, e.NewValue, true); }));

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return Child is FrameworkElement ? new[] { (DependencyObject)Child } : Enumerable.Empty<DependencyObject>(); }
        }
    }

    [ContentProperty("Text")]
    public partial class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }

        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
    }

    public partial class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(string.Empty, (d, e) => ((TextBox)d).OnTextChanged()));

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }

        public event TextChangedEventHandler TextChanged;

        private void OnTextChanged()
        {
            var handler = TextChanged;
            if (handler != null) handler(this, new TextChangedEventArgs { OriginalSource = this });
        }
    }

    public partial class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox), new PropertyMetadata(string.Empty, (d, e) => ((PasswordBox)d).OnPasswordChanged()));

        public string Password { get { return (string)GetValue(PasswordProperty); } set { SetValue(PasswordProperty, value); } }

        public event RoutedEventHandler PasswordChanged;

        private void OnPasswordChanged()
        {
            var handler = PasswordChanged;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public partial class Button : ButtonBase
    {
    }

    public partial class HyperlinkButton : ButtonBase
    {
        /// <summary>
        /// Only stored: a click here raises Click and runs Command but never navigates to
        /// NavigateUri, as the phone's HyperlinkButton does.
        /// </summary>
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }
    }

    public partial class CheckBox : ToggleButton
    {
    }

    public partial class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), null);

        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
    }

    public partial class ProgressBar : RangeBase
    {
        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBar), null);

        public bool IsIndeterminate { get { return (bool)GetValue(IsIndeterminateProperty); } set { SetValue(IsIndeterminateProperty, value); } }
    }

    /// <summary>The items of an ItemsControl: its own, or a copy of ItemsSource kept in step.</summary>
    public partial class ItemCollection : ObservableCollection<object>
    {
    }

    [ContentProperty("Items")]
    public partial class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null, (d, e) => ((ItemsControl)d).OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), null);
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsControl), null);
        private readonly ItemCollection _items = new ItemCollection();

        public ItemsControl()
        {
            _items.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (var i in e.OldItems) Adopt(this, i, false);
                if (e.NewItems != null) foreach (var i in e.NewItems) Adopt(this, i, true);
                OnItemsChanged(e);
            };
        }

        /// <summary>
        /// Items can be changed here even while ItemsSource is set; on the phone that throws
        /// InvalidOperationException.
        /// </summary>
        public ItemCollection Items
        {
            get { return _items; }
        }

        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }

        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }

        public string DisplayMemberPath { get { return (string)GetValue(DisplayMemberPathProperty); } set { SetValue(DisplayMemberPathProperty, value); } }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        protected virtual void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            var old = oldValue as INotifyCollectionChanged;
            if (old != null) old.CollectionChanged -= SourceChanged;
            var source = newValue as INotifyCollectionChanged;
            if (source != null) source.CollectionChanged += SourceChanged;
            SourceChanged(null, null);
        }

        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var now = ItemsSource == null ? new List<object>() : ItemsSource.Cast<object>().ToList();
            for (var i = _items.Count - 1; i >= 0; i--)
                if (i >= now.Count || !Equals(_items[i], now[i])) _items.RemoveAt(i);
            for (var i = _items.Count; i < now.Count; i++)
                _items.Add(now[i]);
        }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return _items.OfType<FrameworkElement>(); }
        }
    }

    public partial class ListBox : Selector
    {
    }
}

namespace System.Windows.Controls.Primitives
{
    public partial class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }

        /// <summary>What a tap on the button does: raises Click, then runs Command.</summary>
        protected virtual void OnClick()
        {
            var handler = Click;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }
    }

    public partial class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, (d, e) => ((ToggleButton)d).OnIsCheckedChanged((bool?)e.NewValue)));

        public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        protected override void OnClick()
        {
            // From null this gives true; the phone's two-state toggle goes from true to false and
            // from false or null to true only for false, so null becomes false.
            IsChecked = IsChecked != true;
            base.OnClick();
        }

        private void OnIsCheckedChanged(bool? value)
        {
            // A null value raises Unchecked here; on the phone null raises Indeterminate, an event
            // this stub lacks.
            var handler = value == true ? Checked : Unchecked;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public abstract partial class RangeBase : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), null);
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), null);

        /// <summary>
        /// Value is not kept between Minimum and Maximum here; the phone's RangeBase coerces it
        /// into that range and raises ValueChanged, which this stub lacks.
        /// </summary>
        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
    }

    /// <summary>An ItemsControl with one selected item; a change raises SelectionChanged.</summary>
    public abstract partial class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(null, (d, e) => ((Selector)d).OnSelectedItemChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, (d, e) => ((Selector)d).OnSelectedIndexChanged((int)e.NewValue)));

        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }

        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }

        public event SelectionChangedEventHandler SelectionChanged;

        private bool _syncing;

        private void OnSelectedItemChanged(object oldItem, object newItem)
        {
            _syncing = true;
            SelectedIndex = Items.IndexOf(newItem);
            _syncing = false;
            var handler = SelectionChanged;
            if (handler != null)
                handler(this, new SelectionChangedEventArgs(oldItem == null ? new object[0] : new[] { oldItem }, newItem == null ? new object[0] : new[] { newItem }) { OriginalSource = this });
        }

        private void OnSelectedIndexChanged(int index)
        {
            if (_syncing) return;
            SelectedItem = index >= 0 && index < Items.Count ? Items[index] : null;
        }
    }
}

namespace System.Windows.Input
{
    public partial class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public partial class MouseButtonEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public static partial class FocusManager
    {
        internal static object Focused;

        public static object GetFocusedElement()
        {
            return Focused;
        }
    }
}
