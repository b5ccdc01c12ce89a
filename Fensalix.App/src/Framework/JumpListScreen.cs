/*
 * Base screen for pages that show a RadJumpList grouped by a key, holding the group descriptors
 * the list binds to and a fixed set of picker keys. When a key in the group picker is tapped, it
 * moves the list to the group whose key equals that key. Subclasses add descriptors whose keys are
 * compared against the picker strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Caliburn.Micro;
using Fensalix.App.Models;
using Fensalix.App.Services;
using Fensalix.Core.Services;

using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace Fensalix.App.Framework
{
    public class JumpListScreen : ExtendedScreen {

        public JumpListScreen() {
            GroupPickerItems = new List<string>();
            GroupDescriptors = new ObservableCollection<DataDescriptor>();
            // Must follow creation of the list above, because LoadGroupPickerItems appends to
            // GroupPickerItems.
            LoadGroupPickerItems();
        }

        protected JumpListScreen(IPhoneService phoneService, INavigationService navigationService, IProgressService progressService, IBusyWatcher busyWatcher, ISharedData sharedData, IAuthService authService, ISyncService syncService, IMusicManager musicManager) : 
            base(phoneService, navigationService, progressService, busyWatcher, sharedData, authService, syncService, musicManager) {
            GroupPickerItems = new List<string>();
            GroupDescriptors = new ObservableCollection<DataDescriptor>();
            LoadGroupPickerItems();
        }

        public List<string> GroupPickerItems { get; set; }

        private ObservableCollection<DataDescriptor> _groupDescriptors;
        public ObservableCollection<DataDescriptor> GroupDescriptors
        {
            get { return _groupDescriptors; }
            // Replacing the whole collection raises this notification, while adding to the
            // existing one relies on ObservableCollection's own change events.
            set 
            { 
                _groupDescriptors = value;
                NotifyOfPropertyChange(() => GroupDescriptors);
            }
        }

        /// <summary>
        /// Compares each group's key to the tapped picker item with object.Equals, so tapping "b"
        /// targets the group keyed "b". If the sender is not a RadJumpList or no key matches,
        /// DataItemToNavigate is left as it was.
        /// </summary>
        public void OnJumpListGroupPickerItemTap(object sender, GroupPickerItemTapEventArgs e) {
            var jumpList = sender as RadJumpList;
            if (jumpList == null) {
                return;
            }
            foreach (var dataGroup in jumpList.Groups) {
                if (object.Equals(e.DataItem, dataGroup.Key)) {
                    e.DataItemToNavigate = dataGroup;
                    return;
                }
            }
        }

        /// <summary>
        /// Gives 27 picker entries: "#" and then the 26 lowercase letters.
        /// </summary>
        private const String Alphabet = "#abcdefghijklmnopqrstuvwxyz";
        /// <summary>
        /// Appends without clearing, so calling it again adds duplicate entries.
        /// </summary>
        protected void LoadGroupPickerItems() {
            foreach (var c in Alphabet) {
                GroupPickerItems.Add(new string(c, 1));
            }
        }
    }
}
