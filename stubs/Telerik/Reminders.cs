// Stand-in for Telerik's Telerik.Windows.Controls.Reminders namespace: the app imports it and uses none of its types.
namespace Telerik.Windows.Controls.Reminders {
}
