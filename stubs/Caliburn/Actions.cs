// Stand-in for Caliburn.Micro's actions: Message.Attach, Parser, ActionMessage, MessageBinder,
// the phone's AppBarButton/AppBarMenuItem, and Action.Invoke (a stand-in helper for the host).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Shell;

namespace Caliburn.Micro
{
    /// <summary>cal:Message.Attach="[Event E] = [Action M(p, ...)]; ..." (or "M(...)" on the element's default event).</summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached("Attach", typeof(string), typeof(Message),
            new PropertyMetadata(null, (d, e) => Parser.Parse(d, (string)e.NewValue)));

        public static void SetAttach(DependencyObject d, string attachText)
        {
            d.SetValue(AttachProperty, attachText);
        }
    }

    public static class Parser
    {
        private static readonly Regex Trigger = new Regex(@"^\[Event\s+(\w+)\]\s*=\s*\[Action\s+(.+)\]$");
        private static readonly Regex ActionText = new Regex(@"^(\w+)\s*(?:\((.*)\))?$");

        public static void Parse(DependencyObject target, string text)
        {
            foreach (var part in (text ?? "").Split(';').Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                var match = Trigger.Match(part);
                var convention = ConventionManager.GetElementConvention(target.GetType());
                if (!match.Success && convention == null) throw new InvalidOperationException("No default event for " + target.GetType().Name + ".");
                ParseAction(match.Success ? match.Groups[2].Value : part).Attach(target, match.Success ? match.Groups[1].Value : convention.EventName);
            }
        }

        internal static ActionMessage ParseAction(string text)
        {
            var match = ActionText.Match(text.Trim());
            if (!match.Success) throw new FormatException("Cannot read the action '" + text + "'.");
            var message = new ActionMessage { MethodName = match.Groups[1].Value };
            message.Parameters.AddRange(match.Groups[2].Value.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0));
            return message;
        }
    }

    /// <summary>
    /// Invokes a method on the target (the DataContext of the element, or of the nearest parent,
    /// that has it) when the element's event fires, if its Can guard allows; the guard also enables
    /// or disables the element or app bar item.
    /// </summary>
    public class ActionMessage
    {
        private readonly List<string> _parameters = new List<string>();
        internal DependencyObject Source;
        private IApplicationBarMenuItem _appBarItem;
        private INotifyPropertyChanged _watched;

        public string MethodName { get; set; }

        public List<string> Parameters
        {
            get { return _parameters; }
        }

        internal void Attach(DependencyObject source, string eventName)
        {
            Source = source;
            var ev = source.GetType().GetEvent(eventName);
            if (ev == null) throw new InvalidOperationException(source.GetType().Name + " has no event " + eventName + ".");
            ev.AddEventHandler(source, Delegate.CreateDelegate(ev.EventHandlerType, this, GetType().GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Instance)));
            if (source is FrameworkElement) ((FrameworkElement)source).DataContextChanged += (s, e) => Watch();
            Watch();
        }

        internal void AttachToAppBar(FrameworkElement page, IApplicationBarMenuItem item)
        {
            Source = page;
            _appBarItem = item;
            item.Click += OnEvent;
            Watch();
        }

        private void OnEvent(object sender, object eventArgs)
        {
            var target = FindTarget();
            if (target == null) throw new InvalidOperationException("No target found for method " + MethodName + ".");
            Invoke(target, eventArgs, null);
        }

        /// <summary>Runs the method unless its Can guard says no (then false).</summary>
        internal bool Invoke(object target, object eventArgs, object item)
        {
            var method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == MethodName);
            if (method == null) throw new MissingMethodException(target.GetType().FullName, MethodName);
            var guard = Guard(target.GetType());
            if (guard != null && !(bool)guard.GetValue(target, null)) return false;
            var used = false;
            var args = method.GetParameters().Select((p, i) =>
            {
                var value = i < _parameters.Count ? Evaluate(_parameters[i], target, eventArgs) : Evaluate("$" + p.Name, target, eventArgs);
                if (value == null && !used && item != null && p.ParameterType.IsInstanceOfType(item))
                {
                    value = item;
                    used = true;
                }
                return value == null && p.HasDefaultValue ? p.DefaultValue : MessageBinder.CoerceValue(p.ParameterType, value);
            }).ToArray();
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }

        /// <summary>The Can guard: CanM, or CanX for an async action XAsync.</summary>
        private PropertyInfo Guard(Type type)
        {
            return type.GetProperty("Can" + MethodName) ?? (MethodName.EndsWith("Async") ? type.GetProperty("Can" + MethodName.Substring(0, MethodName.Length - 5)) : null);
        }

        /// <summary>$source, $eventArgs, $dataContext, 'text', a target property, else the text itself.</summary>
        private object Evaluate(string text, object target, object eventArgs)
        {
            switch (text.ToLowerInvariant())
            {
                case "$source": return Source;
                case "$eventargs": return eventArgs;
                case "$datacontext": return Source is FrameworkElement ? ((FrameworkElement)Source).DataContext : null;
            }
            if (text.StartsWith("$")) return null;
            if (text.Length > 1 && text.StartsWith("'") && text.EndsWith("'")) return text.Substring(1, text.Length - 2);
            var property = target.GetType().GetProperty(text);
            return property != null ? property.GetValue(target, null) : text;
        }

        private object FindTarget()
        {
            for (var element = Source as FrameworkElement; element != null; element = element.Parent as FrameworkElement)
                if (element.DataContext != null && element.DataContext.GetType().GetMethods().Any(m => m.Name == MethodName)) return element.DataContext;
            return null;
        }

        /// <summary>Follows the target's Can guard into IsEnabled.</summary>
        private void Watch()
        {
            if (_watched != null) _watched.PropertyChanged -= OnTargetPropertyChanged;
            var target = FindTarget();
            _watched = target as INotifyPropertyChanged;
            if (_watched != null) _watched.PropertyChanged += OnTargetPropertyChanged;
            UpdateAvailability(target);
        }

        private void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "Can" + MethodName || "Can" + MethodName == e.PropertyName + "Async") UpdateAvailability(sender);
        }

        private void UpdateAvailability(object target)
        {
            var guard = target == null ? null : Guard(target.GetType());
            if (guard == null) return;
            var enabled = (bool)guard.GetValue(target, null);
            if (_appBarItem != null) _appBarItem.IsEnabled = enabled;
            else if (Source is Control) ((Control)Source).IsEnabled = enabled;
        }
    }

    public static class MessageBinder
    {
        /// <summary>The value as the type: as it is when it fits, else converted from its text.</summary>
        public static object CoerceValue(Type destinationType, object providedValue)
        {
            if (providedValue == null) return destinationType.IsValueType ? Activator.CreateInstance(destinationType) : null;
            if (destinationType.IsInstanceOfType(providedValue)) return providedValue;
            var text = providedValue as string ?? Convert.ToString(providedValue, CultureInfo.InvariantCulture);
            return TypeDescriptor.GetConverter(destinationType).ConvertFromInvariantString(text);
        }
    }

    /// <summary>An app bar button that invokes the page view model's action named by Message.</summary>
    public class AppBarButton : ApplicationBarIconButton
    {
        public string Message { get; set; }
    }

    /// <summary>An app bar menu item that invokes the page view model's action named by Message.</summary>
    public class AppBarMenuItem : ApplicationBarMenuItem
    {
        public string Message { get; set; }
    }

    /// <summary>Stand-in helper for the host and tests: what a tap does.</summary>
    public static class Action
    {
        /// <summary>
        /// Invokes methodName on target as an action of view would ($source is the view; a parameter
        /// of item's type takes item); false when its Can guard says no.
        /// </summary>
        public static bool Invoke(object target, string methodName, DependencyObject view = null, object item = null)
        {
            return new ActionMessage { MethodName = methodName, Source = view }.Invoke(target, null, item);
        }
    }
}
