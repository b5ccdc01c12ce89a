// Stand-in for Caliburn.Micro's core for the phone: PropertyChangedBase, BindableCollection,
// Execute, IoC and AssemblySource.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>Raises PropertyChanged on the UI thread.</summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void NotifyOfPropertyChange(string propertyName)
        {
            if (PropertyChanged == null) return;
            Execute.OnUIThread(() =>
            {
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
            });
        }

        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            NotifyOfPropertyChange(property.GetMemberInfo().Name);
        }
    }

    /// <summary>An observable collection changed on the UI thread.</summary>
    public class BindableCollection<T> : ObservableCollection<T>
    {
        protected override void InsertItem(int index, T item) { Execute.OnUIThread(() => base.InsertItem(index, item)); }
        protected override void SetItem(int index, T item) { Execute.OnUIThread(() => base.SetItem(index, item)); }
        protected override void RemoveItem(int index) { Execute.OnUIThread(() => base.RemoveItem(index)); }
        protected override void ClearItems() { Execute.OnUIThread(() => base.ClearItems()); }
    }

    public static class Execute
    {
        /// <summary>Never in a designer here.</summary>
        public static bool InDesignMode
        {
            get { return false; }
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void OnUIThread(this System.Action action)
        {
            var dispatcher = Deployment.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
                return;
            }
            Exception error = null;
            var done = new ManualResetEvent(false);
            dispatcher.BeginInvoke(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            done.WaitOne();
            if (error != null) throw new TargetInvocationException(error);
        }
    }

    /// <summary>The container as the framework sees it; the bootstrapper sets it.</summary>
    public static class IoC
    {
        public static Func<Type, string, object> GetInstance;

        public static T Get<T>(string key = null)
        {
            return (T)GetInstance(typeof(T), key);
        }
    }

    /// <summary>The assemblies searched for views, view models and storage handlers.</summary>
    public static class AssemblySource
    {
        public static readonly List<Assembly> Instance = new List<Assembly>();
    }

    internal static class ExpressionExtensions
    {
        /// <summary>The member a lambda such as () => X, p => p.X or p => (object)p.X names.</summary>
        public static MemberInfo GetMemberInfo(this LambdaExpression expression)
        {
            var body = expression.Body is UnaryExpression ? ((UnaryExpression)expression.Body).Operand : expression.Body;
            return ((MemberExpression)body).Member;
        }
    }
}
