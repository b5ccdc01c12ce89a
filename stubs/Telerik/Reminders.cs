// Stand-in for Telerik's Telerik.Windows.Controls.Reminders namespace: the app imports it and uses
// none of its types; a namespace needs a type to exist in an assembly, so it holds an internal one.
namespace Telerik.Windows.Controls.Reminders {
    internal static class NamespaceHolder {
    }
}
