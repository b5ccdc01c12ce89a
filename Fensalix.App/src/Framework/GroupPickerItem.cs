/*
 * Plain holder of a display name and an enabled flag.
 */
using System;
namespace Fensalix.App.Framework {
    public class GroupPickerItem {
        public bool IsEnabled { get; set; }
        public String Name { get; set; }        
    }
}
