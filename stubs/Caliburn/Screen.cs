// Stand-in for Caliburn.Micro's screens and conductors: IScreen, Screen, Conductor<T>.Collection.OneActive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Caliburn.Micro
{
    public interface IHaveDisplayName { string DisplayName { get; set; } }

    /// <summary>
    /// Caliburn.Micro's IActivate also declares an Activated event, which this stub leaves out.
    /// </summary>
    public interface IActivate { bool IsActive { get; } void Activate(); }

    public class DeactivationEventArgs : EventArgs { public bool WasClosed { get; set; } }

    public interface IDeactivate
    {
        event EventHandler<DeactivationEventArgs> Deactivated;
        void Deactivate(bool close);
    }

    public interface IClose { void TryClose(); }

    public interface IChild { object Parent { get; set; } }

    public interface IViewAware
    {
        void AttachView(object view, object context = null);
        object GetView(object context = null);
    }

    public interface IScreen : IHaveDisplayName, IActivate, IDeactivate, IClose, INotifyPropertyChanged { }

    public interface IConductor { void DeactivateItem(object item, bool close); }

    public interface IHaveActiveItem { object ActiveItem { get; set; } }

    public interface IParent { IEnumerable GetChildren(); }

    /// <summary>A view model with a life: initialized once, activated and deactivated, views attached.</summary>
    public class Screen : PropertyChangedBase, IScreen, IChild, IViewAware
    {
        private static readonly object DefaultContext = new object();
        private readonly Dictionary<object, object> _views = new Dictionary<object, object>();
        private string _displayName;
        private bool _initialized;

        public Screen()
        {
            _displayName = GetType().FullName;
        }

        public event EventHandler<DeactivationEventArgs> Deactivated;

        public object Parent { get; set; }

        public bool IsActive { get; private set; }

        public virtual string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; NotifyOfPropertyChange("DisplayName"); }
        }

        protected virtual void OnInitialize() { }
        protected virtual void OnActivate() { }
        protected virtual void OnDeactivate(bool close) { }
        protected virtual void OnViewAttached(object view, object context) { }
        protected virtual void OnViewLoaded(object view) { }

        void IActivate.Activate()
        {
            if (IsActive) return;
            if (!_initialized)
            {
                _initialized = true;
                OnInitialize();
            }
            IsActive = true;
            OnActivate();
        }

        void IDeactivate.Deactivate(bool close)
        {
            if (!IsActive && !(_initialized && close)) return;
            IsActive = false;
            OnDeactivate(close);
            var handler = Deactivated;
            if (handler != null) handler(this, new DeactivationEventArgs { WasClosed = close });
            if (close) _views.Clear();
        }

        /// <summary>Asks the conductor to close this; without one, closes (deactivates) itself.</summary>
        public virtual void TryClose()
        {
            var conductor = Parent as IConductor;
            // Without a conductor, this stub deactivates itself with close. Caliburn.Micro's
            // Screen instead closes its attached views, through a Close method or by setting
            // IsOpen to false, and leaves the deactivation to what follows from that.
            if (conductor != null) conductor.DeactivateItem(this, true);
            else ((IDeactivate)this).Deactivate(true);
        }

        /// <summary>Keeps the view; OnViewLoaded follows a newly attached view's first Loaded.</summary>
        public virtual void AttachView(object view, object context = null)
        {
            var old = GetView(context);
            _views[context ?? DefaultContext] = view;
            var element = view as FrameworkElement;
            if (element != null && element != old)
            {
                RoutedEventHandler loaded = null;
                loaded = (s, e) =>
                {
                    element.Loaded -= loaded;
                    OnViewLoaded(view);
                };
                element.Loaded += loaded;
            }
            OnViewAttached(view, context);
        }

        public virtual object GetView(object context = null)
        {
            object view;
            _views.TryGetValue(context ?? DefaultContext, out view);
            return view;
        }
    }

    internal static class ScreenExtensions
    {
        public static void TryActivate(object item)
        {
            if (item is IActivate) ((IActivate)item).Activate();
        }

        public static void TryDeactivate(object item, bool close)
        {
            if (item is IDeactivate) ((IDeactivate)item).Deactivate(close);
        }
    }

    public partial class Conductor<T>
    {
        public partial class Collection
        {
            /// <summary>Conducts many items, one of them active while the conductor is.</summary>
            public class OneActive : Screen, IConductor, IHaveActiveItem, IParent
            {
                private readonly BindableCollection<T> _items = new BindableCollection<T>();
                private T _activeItem;

                public OneActive()
                {
                    _items.CollectionChanged += (s, e) =>
                    {
                        if (e.Action == NotifyCollectionChangedAction.Add)
                            foreach (var child in e.NewItems.OfType<IChild>()) child.Parent = this;
                    };
                }

                public BindableCollection<T> Items
                {
                    get { return _items; }
                }

                public T ActiveItem
                {
                    get { return _activeItem; }
                    set { ActivateItem(value); }
                }

                object IHaveActiveItem.ActiveItem
                {
                    get { return ActiveItem; }
                    set { ActivateItem((T)value); }
                }

                public IEnumerable GetChildren()
                {
                    return _items;
                }

                public void ActivateItem(T item)
                {
                    if (item == null || !item.Equals(_activeItem)) ChangeActiveItem(item, false);
                    else if (IsActive) ScreenExtensions.TryActivate(item);
                }

                /// <summary>Closing removes the item (the active one leaves none active).</summary>
                public void DeactivateItem(object item, bool close)
                {
                    // When the active item closes, Caliburn.Micro's OneActive activates a
                    // neighbouring item and first checks whether the item can close. This stub
                    // does neither.
                    if (close && Equals(item, _activeItem)) ChangeActiveItem(default(T), true);
                    else ScreenExtensions.TryDeactivate(item, close);
                    if (close) _items.Remove((T)item);
                }

                protected virtual void ChangeActiveItem(T newItem, bool closePrevious)
                {
                    ScreenExtensions.TryDeactivate(_activeItem, closePrevious);
                    if (newItem != null && !_items.Contains(newItem)) _items.Add(newItem);
                    if (IsActive) ScreenExtensions.TryActivate(newItem);
                    _activeItem = newItem;
                    NotifyOfPropertyChange("ActiveItem");
                }

                protected override void OnActivate()
                {
                    ScreenExtensions.TryActivate(_activeItem);
                }

                protected override void OnDeactivate(bool close)
                {
                    if (!close)
                    {
                        ScreenExtensions.TryDeactivate(_activeItem, false);
                        return;
                    }
                    foreach (var item in _items.ToList()) ScreenExtensions.TryDeactivate(item, true);
                    _items.Clear();
                }
            }
        }
    }
}
