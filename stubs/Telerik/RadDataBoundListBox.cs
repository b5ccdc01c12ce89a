// Stand-in for Telerik's phone list controls: RadDataBoundListBox with its items, RadContextMenu, DataTemplateSelector.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls {
    /// <summary>A list whose SelectedItem raises SelectionChanged on every change.</summary>
    public class RadDataBoundListBox : ItemsControl {
        private object _selectedItem;

        public event SelectionChangedEventHandler SelectionChanged;

        public object SelectedItem {
            get { return _selectedItem; }
            set {
                var old = _selectedItem;
                if (Equals(old, value)) return;
                _selectedItem = value;
                var handler = SelectionChanged;
                if (handler != null) handler(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, value == null ? new object[0] : new[] { value }));
            }
        }
    }

    public class RadDataBoundListBoxItem : ContentControl {
    }

    /// <summary>The menu an element opens when held; its items act on the held element's DataContext.</summary>
    public class RadContextMenu : ItemsControl {
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu), null);

        public static RadContextMenu GetContextMenu(DependencyObject element) {
            return (RadContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, RadContextMenu value) {
            element.SetValue(ContextMenuProperty, value);
        }
    }

    public class RadContextMenuItem : ContentControl {
        public event EventHandler<EventArgs> Tapped;
    }

    /// <summary>Shows its Content with the template SelectTemplate picks.</summary>
    public class DataTemplateSelector : ContentControl {
        public virtual DataTemplate SelectTemplate(object item, DependencyObject container) {
            return null;
        }

        protected override void OnContentChanged(object oldContent, object newContent) {
            base.OnContentChanged(oldContent, newContent);
            ContentTemplate = SelectTemplate(newContent, this);
        }
    }
}
