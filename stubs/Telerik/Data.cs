// Stand-in for Telerik's phone data engine (Telerik.Windows.Data): group descriptors and the groups they make.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Telerik.Windows.Data {
    public enum ListSortMode { None, Ascending, Descending }

    public abstract class DataDescriptor {
        internal abstract IEnumerable<DataGroup> GroupItems(IEnumerable items);
    }

    /// <summary>Groups items by the key its function gives, groups sorted by key unless SortMode is None.</summary>
    public class GenericGroupDescriptor<TItem, TKey> : DataDescriptor {
        public GenericGroupDescriptor(Func<TItem, TKey> keySelector) {
            KeySelector = keySelector;
            SortMode = ListSortMode.Ascending;
        }

        public Func<TItem, TKey> KeySelector { get; set; }
        public ListSortMode SortMode { get; set; }

        internal override IEnumerable<DataGroup> GroupItems(IEnumerable items) {
            var groups = items.Cast<TItem>().GroupBy(KeySelector);
            if (SortMode == ListSortMode.Ascending) groups = groups.OrderBy(g => g.Key);
            if (SortMode == ListSortMode.Descending) groups = groups.OrderByDescending(g => g.Key);
            return groups.Select(g => new DataGroup(g.Key, g.Cast<object>().ToList())).ToList();
        }
    }

    public class DataGroup {
        public DataGroup(object key, IList<object> items) {
            Key = key;
            Items = items;
        }

        public object Key { get; private set; }
        public IList<object> Items { get; private set; }
    }
}
