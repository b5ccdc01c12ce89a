// Stand-in for the Windows Phone SDK's XAML loader (System.Windows.Markup.XamlReader and what
// Application.LoadComponent does): builds the objects a XAML file declares. A plain {Binding Path}
// binds; other markup extensions are not evaluated; styles and templates are kept, not applied.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static partial class XamlReader
    {
        public static object Load(string xaml)
        {
            return XamlLoader.LoadTemplate(XElement.Parse(xaml));
        }
    }

    public partial class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message)
        {
        }
    }
}

namespace System.Windows
{
    internal static class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly XNamespace Mc = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        private static readonly string[] Presentation = { "http://schemas.microsoft.com/winfx/2006/xaml/presentation", "http://schemas.microsoft.com/client/2007" };
        private static readonly string[] PresentationNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media", "System.Windows.Media.Imaging", "System.Windows.Media.Animation", "System.Windows.Data", "System.Windows.Input", "System.Windows.Navigation" };
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        private class Context
        {
            public object Root;
            public Dictionary<string, object> Scope = new Dictionary<string, object>();
        }

        /// <summary>Fills an existing object (a page, control or app) from its XAML.</summary>
        internal static void Load(object root, XElement xaml)
        {
            var context = new Context { Root = root };
            SetScope(root, context);
            Fill(root, xaml, context);
        }

        /// <summary>Builds a new tree (a template's content, XamlReader.Load) with its own name scope.</summary>
        internal static DependencyObject LoadTemplate(XElement xaml)
        {
            var context = new Context();
            var result = Create(xaml, context);
            SetScope(result, context);
            return (DependencyObject)result;
        }

        private static void SetScope(object root, Context context)
        {
            var element = root as FrameworkElement;
            if (element != null) element.NameScope = context.Scope;
        }

        private static object Create(XElement e, Context context)
        {
            var obj = Activator.CreateInstance(ResolveType(e.Name.Namespace, e.Name.LocalName, e));
            if (context.Root == null) context.Root = obj;
            Fill(obj, e, context);
            return obj;
        }

        private static void Fill(object obj, XElement e, Context context)
        {
            var name = (string)e.Attribute(X + "Name") ?? (string)e.Attribute("Name");
            if (name != null) context.Scope[name] = obj;
            var template = obj as FrameworkTemplate;
            if (template != null)
            {
                template.Xaml = e.Elements().FirstOrDefault();
                return;
            }
            // Only attributes in the namespaces that mc:Ignorable lists are skipped here. A child
            // element in such a namespace is still built as a type below, whereas XAML drops
            // ignorable elements as well.
            var ignorable = ((string)e.AncestorsAndSelf().Select(a => a.Attribute(Mc + "Ignorable")).FirstOrDefault(a => a != null) ?? "")
                .Split(' ').Where(p => p != "").Select(p => e.GetNamespaceOfPrefix(p)).ToList();
            foreach (var attribute in e.Attributes())
            {
                var ns = attribute.Name.Namespace;
                if (attribute.IsNamespaceDeclaration || ns == X || ns == Mc || ignorable.Contains(ns)) continue;
                var value = attribute.Value;
                if (value.StartsWith("{}")) value = value.Substring(2);
                else if (value.StartsWith("{"))
                {
                    Bind(obj, attribute.Name.LocalName, value);
                    continue;
                }
                var local = attribute.Name.LocalName;
                var dot = local.IndexOf('.');
                if (dot > 0)
                {
                    var owner = ResolveType(ns == XNamespace.None ? e.GetDefaultNamespace() : ns, local.Substring(0, dot), e);
                    SetAttached(owner, local.Substring(dot + 1), obj, value, e);
                    continue;
                }
                var ev = obj.GetType().GetEvent(local);
                if (ev != null)
                {
                    // The handler is looked up by name on the tree's root even in a tree built by
                    // XamlReader.Load. Silverlight's XamlReader.Load does not accept event
                    // attributes at all.
                    ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, context.Root, value));
                    continue;
                }
                var property = FindProperty(obj.GetType(), local);
                if (property == null) throw new XamlParseException("Unknown attribute " + local + " on " + e.Name.LocalName + ".");
                property.SetValue(obj, Convert(value, property.PropertyType, e), null);
            }
            foreach (var node in e.Nodes())
            {
                var text = node as XText;
                if (text != null && text.Value.Trim() != "") AddContent(obj, text.Value.Trim(), null, e);
                var child = node as XElement;
                if (child == null) continue;
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    AddContent(obj, Create(child, context), Key(child), child);
                    continue;
                }
                var propertyName = child.Name.LocalName.Substring(dot + 1);
                var property = FindProperty(obj.GetType(), propertyName);
                if (property == null)
                {
                    var owner = ResolveType(child.Name.Namespace, child.Name.LocalName.Substring(0, dot), child);
                    SetAttached(owner, propertyName, obj, child.Elements().Select(c => Create(c, context)).Single(), child);
                    continue;
                }
                foreach (var item in child.Elements())
                {
                    var value = Create(item, context);
                    var current = property.GetValue(obj, null);
                    if ((current is IList || current is IDictionary) && !property.PropertyType.IsInstanceOfType(value)) Add(current, value, Key(item));
                    else property.SetValue(obj, value, null);
                }
            }
        }

        private static readonly Regex PlainBinding = new Regex(@"^\{Binding(?:\s+(?:Path=)?([\w.]+))?\s*\}$");

        /// <summary>"{Binding Path}" binds the dependency property to the element's DataContext.</summary>
        private static void Bind(object obj, string name, string value)
        {
            var match = PlainBinding.Match(value);
            var field = obj.GetType().GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (match.Success && field != null && obj is DependencyObject)
                BindingOperations.SetBinding((DependencyObject)obj, (DependencyProperty)field.GetValue(null), new Binding(match.Groups[1].Value));
        }

        private static object Key(XElement e)
        {
            return (string)e.Attribute(X + "Key") ?? (string)e.Attribute(X + "Name");
        }

        private static void Add(object collection, object value, object key)
        {
            var dictionary = collection as IDictionary;
            if (dictionary == null) ((IList)collection).Add(value);
            else dictionary[key] = value;
        }

        private static void AddContent(object obj, object value, object key, XElement e)
        {
            var attribute = (ContentPropertyAttribute)obj.GetType().GetCustomAttributes(typeof(ContentPropertyAttribute), true).FirstOrDefault();
            if (attribute == null)
            {
                if (obj is IList || obj is IDictionary) Add(obj, value, key);
                else throw new XamlParseException(obj.GetType().Name + " takes no content.");
                return;
            }
            var property = FindProperty(obj.GetType(), attribute.Name);
            var current = property.GetValue(obj, null);
            if ((current is IList || current is IDictionary) && !property.PropertyType.IsInstanceOfType(value)) Add(current, value, key);
            else property.SetValue(obj, value is string ? Convert((string)value, property.PropertyType, e) : value, null);
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null) return property;
            }
            return null;
        }

        private static void SetAttached(Type owner, string name, object target, object value, XElement e)
        {
            var setter = owner.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static);
            if (setter == null) throw new XamlParseException("Unknown attached property " + owner.Name + "." + name + ".");
            var type = setter.GetParameters()[1].ParameterType;
            setter.Invoke(null, new[] { target, value is string ? Convert((string)value, type, e) : value });
        }

        /// <summary>An attribute's text as a value of the property's type.</summary>
        internal static object Convert(string s, Type type, XElement e)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(object) || t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(Uri)) return ToUri(s);
            if (t == typeof(double) && s == "Auto") return double.NaN;
            if (t == typeof(Type))
            {
                var colon = s.IndexOf(':');
                return ResolveType(colon < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(s.Substring(0, colon)), s.Substring(colon + 1), e);
            }
            if (t == typeof(Brush)) return SolidColorBrush.Parse(s);
            if (t == typeof(ImageSource)) return new BitmapImage(ToUri(s));
            if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            if (t == typeof(PropertyPath)) return new PropertyPath(s);
            if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
            var parse = t.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null) return parse.Invoke(null, new object[] { s });
            var ctor = t.GetConstructor(new[] { typeof(string) });
            if (ctor != null) return ctor.Invoke(new object[] { s });
            var named = t.Assembly.GetType(t.FullName + "s");
            var property = named == null ? null : named.GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (property != null) return property.GetValue(null, null);
            throw new XamlParseException("Cannot convert '" + s + "' to " + t.Name + ".");
        }

        /// <summary>"/path" is relative (Mono would take it for a file path).</summary>
        internal static Uri ToUri(string s)
        {
            return new Uri(s, s.StartsWith("/") ? UriKind.Relative : UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// An element name as a type: the presentation namespace is the phone's System.Windows*;
        /// "clr-namespace:NS;assembly=A" is NS in any loaded or referenced assembly.
        /// </summary>
        internal static Type ResolveType(XNamespace ns, string name, XElement e)
        {
            var key = ns.NamespaceName + "|" + name;
            lock (Types)
            {
                Type type;
                if (Types.TryGetValue(key, out type)) return type;
                if (Presentation.Contains(ns.NamespaceName))
                    type = PresentationNamespaces.Select(n => typeof(XamlLoader).Assembly.GetType(n + "." + name)).FirstOrDefault(t => t != null);
                else if (ns.NamespaceName.StartsWith("clr-namespace:"))
                {
                    var parts = ns.NamespaceName.Substring("clr-namespace:".Length).Split(';');
                    var full = parts[0] + "." + name;
                    type = Assemblies().Select(a => a.GetType(full)).FirstOrDefault(t => t != null);
                    if (type == null)
                    {
                        foreach (var a in Assemblies().ToList())
                            foreach (var reference in a.GetReferencedAssemblies())
                                Application.FindAssembly(reference.Name);
                        type = Assemblies().Select(a => a.GetType(full)).FirstOrDefault(t => t != null);
                    }
                }
                if (type == null) throw new XamlParseException("The type " + name + " in " + ns.NamespaceName + " was not found.");
                return Types[key] = type;
            }
        }

        private static IEnumerable<Assembly> Assemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic);
        }
    }
}
