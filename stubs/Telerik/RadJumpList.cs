// Stand-in for Telerik's RadJumpList: a list grouped by its group descriptors, with a group picker.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls {
    public class GroupPickerItemTapEventArgs : EventArgs {
        public object DataItem { get; internal set; }
        public object DataItemToNavigate { get; set; }
    }

    public class RadJumpList : RadDataBoundListBox {
        public event EventHandler<GroupPickerItemTapEventArgs> GroupPickerItemTap;

        public static readonly DependencyProperty GroupDescriptorsSourceProperty = DependencyProperty.Register("GroupDescriptorsSource", typeof(IEnumerable), typeof(RadJumpList), null);
        public static readonly DependencyProperty GroupPickerItemsSourceProperty = DependencyProperty.Register("GroupPickerItemsSource", typeof(IEnumerable), typeof(RadJumpList), null);

        public IEnumerable GroupDescriptorsSource { get { return (IEnumerable)GetValue(GroupDescriptorsSourceProperty); } set { SetValue(GroupDescriptorsSourceProperty, value); } }

        public IEnumerable GroupPickerItemsSource { get { return (IEnumerable)GetValue(GroupPickerItemsSourceProperty); } set { SetValue(GroupPickerItemsSourceProperty, value); } }

        /// <summary>The item last scrolled to the top (a group after a picker jump).</summary>
        public object TopVisibleItem { get; private set; }

        /// <summary>The items grouped by the first group descriptor; none without one.</summary>
        public IEnumerable<DataGroup> Groups {
            get {
                var descriptor = GroupDescriptorsSource == null ? null : GroupDescriptorsSource.OfType<DataDescriptor>().FirstOrDefault();
                var items = ItemsSource ?? Items;
                return descriptor == null || items == null ? Enumerable.Empty<DataGroup>() : descriptor.GroupItems(items);
            }
        }

        public void BringIntoView(object item) {
            TopVisibleItem = item;
        }

        /// <summary>Stand-in helper for the host: taps the picker item shown as text (the item, or its Name);
        /// without picker items the picker shows the group keys. False when no item shows text.</summary>
        public bool TapGroupPickerItem(string text) {
            foreach (var item in GroupPickerItemsSource ?? Groups.Select(g => g.Key)) {
                var name = item == null ? null : item.GetType().GetProperty("Name");
                if (Equals(text, Convert.ToString(name == null ? item : name.GetValue(item, null)))) {
                    var args = new GroupPickerItemTapEventArgs { DataItem = item };
                    var handler = GroupPickerItemTap;
                    if (handler != null) handler(this, args);
                    if (args.DataItemToNavigate != null) BringIntoView(args.DataItemToNavigate);
                    return true;
                }
            }
            return false;
        }
    }
}
