// Stand-in for Caliburn.Micro's view location and binding: ViewLocator, ViewModelLocator,
// ViewModelBinder, ConventionManager (element conventions) and View.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Caliburn.Micro
{
    /// <summary>ViewModels.XViewModel is shown by Views.XView, else Views.X (a page).</summary>
    public static class ViewLocator
    {
        public static Type LocateTypeForModelType(Type modelType)
        {
            var name = modelType.FullName.Replace(".ViewModels.", ".Views.");
            if (name.EndsWith("ViewModel")) name = name.Substring(0, name.Length - "ViewModel".Length);
            return FindType(name + "View", modelType.Assembly) ?? FindType(name, modelType.Assembly);
        }

        /// <summary>The view the model has already, else a new one; a text block when none is found.</summary>
        public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            var viewAware = model as IViewAware;
            var view = viewAware == null ? null : viewAware.GetView(context) as UIElement;
            var viewType = view == null ? LocateTypeForModelType(model.GetType()) : null;
            return view ?? (viewType == null ? new TextBlock { Text = "Cannot find view for " + model.GetType() + "." } : (UIElement)Activator.CreateInstance(viewType));
        }

        internal static Type FindType(string fullName, Assembly near)
        {
            return new[] { near }.Concat(AssemblySource.Instance).Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
        }
    }

    /// <summary>Views.X and Views.XView are shown for ViewModels.XViewModel.</summary>
    public static class ViewModelLocator
    {
        public static Type LocateTypeForViewType(Type viewType)
        {
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            if (name.EndsWith("View")) name = name.Substring(0, name.Length - "View".Length);
            return ViewLocator.FindType(name + "ViewModel", viewType.Assembly);
        }

        /// <summary>The view's DataContext if set, else a new view model from IoC.</summary>
        public static object LocateForView(object view)
        {
            var element = view as FrameworkElement;
            if (element != null && element.DataContext != null) return element.DataContext;
            var type = LocateTypeForViewType(view.GetType());
            return type == null ? null : IoC.GetInstance(type, null);
        }
    }

    public static class ViewModelBinder
    {
        /// <summary>
        /// Makes the model the view's DataContext and applies conventions once: a named element
        /// matching a method invokes it on its convention's event, one matching a property is bound
        /// by its convention; the page's app bar items call their Message. Then attaches the view.
        /// </summary>
        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            var element = view as FrameworkElement;
            if (element != null && element.DataContext != viewModel)
            {
                element.DataContext = viewModel;
                var type = viewModel.GetType();
                foreach (var named in (element.NameScope ?? new Dictionary<string, object>()).ToList())
                {
                    var target = named.Value as FrameworkElement;
                    var convention = target == null || target == element ? null : ConventionManager.GetElementConvention(target.GetType());
                    // A_B names the property path A.B.
                    var path = named.Key.Replace('_', '.');
                    var parts = path.Split('.');
                    var property = type.GetProperty(parts[0]);
                    for (var i = 1; i < parts.Length && property != null; i++) property = property.PropertyType.GetProperty(parts[i]);
                    if (convention == null) continue;
                    if (type.GetMethods().Any(m => m.Name == named.Key)) new ActionMessage { MethodName = named.Key }.Attach(target, convention.EventName);
                    else if (property != null) convention.ApplyBinding(type, path, property, target, convention);
                }
                var bar = element is PhoneApplicationPage ? ((PhoneApplicationPage)element).ApplicationBar : null;
                foreach (var item in bar == null ? new object[0] : bar.Buttons.Cast<object>().Concat(bar.MenuItems.Cast<object>()))
                {
                    var text = item is AppBarButton ? ((AppBarButton)item).Message : item is AppBarMenuItem ? ((AppBarMenuItem)item).Message : null;
                    if (!string.IsNullOrEmpty(text)) Parser.ParseAction(text).AttachToAppBar(element, (IApplicationBarMenuItem)item);
                }
            }
            var viewAware = viewModel as IViewAware;
            if (viewAware != null) viewAware.AttachView(view, context);
        }
    }

    /// <summary>How elements of a type bind to a property and which event fires their action.</summary>
    public class ElementConvention
    {
        public string ParameterProperty { get; set; }
        public string EventName { get; set; }
        public Func<DependencyObject, DependencyProperty> GetBindableProperty { get; set; }
        public Func<Type, string, PropertyInfo, FrameworkElement, ElementConvention, bool> ApplyBinding { get; set; }
    }

    public static class ConventionManager
    {
        private static readonly Dictionary<Type, ElementConvention> Conventions = new Dictionary<Type, ElementConvention>();
        private static DataTemplate _headerTemplate;

        static ConventionManager()
        {
            AddElementConvention<ButtonBase>(ContentControl.ContentProperty, "DataContext", "Click");
            AddElementConvention<ToggleButton>(ToggleButton.IsCheckedProperty, "IsChecked", "Click");
            AddElementConvention<TextBox>(TextBox.TextProperty, "Text", "TextChanged");
            AddElementConvention<PasswordBox>(PasswordBox.PasswordProperty, "Password", "PasswordChanged");
            AddElementConvention<TextBlock>(TextBlock.TextProperty, "Text", "DataContextChanged");
            AddElementConvention<ItemsControl>(ItemsControl.ItemsSourceProperty, "DataContext", "Loaded").ApplyBinding =
                (viewModelType, path, property, element, convention) =>
                {
                    if (!SetBinding(viewModelType, path, property, element, convention)) return false;
                    ShowItemViews((ItemsControl)element);
                    return true;
                };
        }

        public static ElementConvention AddElementConvention<T>(DependencyProperty bindableProperty, string parameterProperty, string eventName)
        {
            return Conventions[typeof(T)] = new ElementConvention
            {
                ParameterProperty = parameterProperty,
                EventName = eventName,
                GetBindableProperty = element => bindableProperty,
                ApplyBinding = SetBinding
            };
        }

        /// <summary>The convention of the type or of its nearest base type that has one.</summary>
        public static ElementConvention GetElementConvention(Type elementType)
        {
            ElementConvention convention = null;
            for (var t = elementType; t != null && !Conventions.TryGetValue(t, out convention); t = t.BaseType) { }
            return convention;
        }

        /// <summary>Binds the convention's property to path (two-way when settable), unless it is bound already.</summary>
        public static bool SetBinding(Type viewModelType, string path, PropertyInfo property, FrameworkElement element, ElementConvention convention)
        {
            var bindable = convention.GetBindableProperty(element);
            if (bindable == null || element.GetBindingExpression(bindable) != null) return false;
            element.SetBinding(bindable, new Binding(path) { Mode = property.GetSetMethod() != null ? BindingMode.TwoWay : BindingMode.OneWay });
            return true;
        }

        /// <summary>
        /// Binds the selection two-way to ActiveX, SelectedX or CurrentX (X the singular of path). A
        /// pivot always shows an item, so with none selected it shows its first.
        /// </summary>
        public static void ConfigureSelectedItem(FrameworkElement selector, DependencyProperty selectedItemProperty, Type viewModelType, string path)
        {
            if (selector.GetBindingExpression(selectedItemProperty) != null) return;
            var singular = path.EndsWith("ies") ? path.Substring(0, path.Length - 3) + "y" : path.TrimEnd('s');
            var name = new[] { "Active", "Selected", "Current" }.Select(p => p + singular).FirstOrDefault(n => viewModelType.GetProperty(n) != null);
            if (name == null) return;
            selector.SetBinding(selectedItemProperty, new Binding(name) { Mode = BindingMode.TwoWay });
            var pivot = selector as Pivot;
            if (pivot != null && pivot.SelectedItem == null && pivot.Items.Count > 0) pivot.SelectedIndex = 0;
        }

        /// <summary>Without a header template, items that have a display name show it as header.</summary>
        public static void ApplyHeaderTemplate(FrameworkElement element, DependencyProperty headerTemplateProperty, DependencyProperty headerTemplateSelectorProperty, Type viewModelType)
        {
            if (element.GetValue(headerTemplateProperty) != null || !typeof(IHaveDisplayName).IsAssignableFrom(viewModelType)) return;
            if (headerTemplateSelectorProperty != null && element.GetValue(headerTemplateSelectorProperty) != null) return;
            element.SetValue(headerTemplateProperty, _headerTemplate ?? (_headerTemplate = (DataTemplate)XamlReader.Load(
                "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><TextBlock Text=\"{Binding DisplayName}\" /></DataTemplate>")));
        }

        /// <summary>
        /// Items shown with no template or display path are view models: each one selected gets its
        /// view, located and bound (what the default item template does when the item is shown).
        /// </summary>
        private static void ShowItemViews(ItemsControl itemsControl)
        {
            var selectionChanged = itemsControl.GetType().GetEvent("SelectionChanged");
            var selectedItem = itemsControl.GetType().GetProperty("SelectedItem");
            if (itemsControl.ItemTemplate != null || !string.IsNullOrEmpty(itemsControl.DisplayMemberPath) || selectionChanged == null || selectedItem == null) return;
            // Shown on the next turn, when the phone lays the list out (after the page's model activates).
            selectionChanged.AddEventHandler(itemsControl, new SelectionChangedEventHandler((s, e) =>
            {
                foreach (var item in e.AddedItems) itemsControl.Dispatcher.BeginInvoke(() => ShowView(item));
            }));
            itemsControl.Dispatcher.BeginInvoke(() => ShowView(selectedItem.GetValue(itemsControl, null)));
        }

        private static void ShowView(object model)
        {
            var viewAware = model as IViewAware;
            if (model == null || model is UIElement || viewAware != null && viewAware.GetView() != null) return;
            if (ViewLocator.LocateTypeForModelType(model.GetType()) != null) ViewModelBinder.Bind(model, ViewLocator.LocateForModel(model, null, null), null);
        }
    }
}
