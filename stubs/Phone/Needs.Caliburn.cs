// Stand-in need of the Caliburn.Micro stand-in: it reads a view's XAML name scope (FrameworkElement.NameScope) to apply its conventions by name.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Caliburn.Micro")]
