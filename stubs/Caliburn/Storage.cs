// Stand-in for Caliburn.Micro's phone storage: StorageHandler<T>, its instructions (InAppSettings,
// InPhoneState, ActiveItemIndex) and the StorageCoordinator that saves and restores them.
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Phone.Shell;

namespace Caliburn.Micro
{
    public interface IStorageHandler
    {
        void Configure();
        bool Handles(object instance);
        void Save(object instance);
        void Restore(object instance);
    }

    /// <summary>One value of an instance, kept under a key in app settings or in the phone's state.</summary>
    public class StorageInstruction<T>
    {
        private Func<IDictionary<string, object>> _store;

        public string Key { get; set; }
        public Func<T, object> Get { get; set; }
        public System.Action<T, object> Set { get; set; }

        /// <summary>Kept in the app's settings: lasts across launches.</summary>
        public StorageInstruction<T> InAppSettings()
        {
            _store = () => IsolatedStorageSettings.ApplicationSettings;
            return this;
        }

        /// <summary>Kept in the phone's state for the app: lasts while the app is away.</summary>
        public StorageInstruction<T> InPhoneState()
        {
            _store = () => PhoneApplicationService.Current.State;
            return this;
        }

        internal void Save(T instance)
        {
            if (_store == null) return;
            var store = _store();
            store[Key] = Get(instance);
            if (store is IsolatedStorageSettings) ((IsolatedStorageSettings)store).Save();
        }

        internal void Restore(T instance)
        {
            object value;
            if (_store != null && _store().TryGetValue(Key, out value)) Set(instance, value);
        }
    }

    public abstract class StorageHandler<T> : IStorageHandler
    {
        private readonly List<StorageInstruction<T>> _instructions = new List<StorageInstruction<T>>();

        public abstract void Configure();

        public StorageInstruction<T> AddInstruction(StorageInstruction<T> instruction)
        {
            _instructions.Add(instruction);
            return instruction;
        }

        /// <summary>Keeps the property the lambda names, under "Type.Property".</summary>
        public StorageInstruction<T> Property(Expression<Func<T, object>> property)
        {
            var info = (PropertyInfo)property.GetMemberInfo();
            return AddInstruction(new StorageInstruction<T>
            {
                Key = typeof(T).FullName + "." + info.Name,
                Get = instance => info.GetValue(instance, null),
                Set = (instance, value) => info.SetValue(instance, MessageBinder.CoerceValue(info.PropertyType, value), null)
            });
        }

        public bool Handles(object instance)
        {
            return instance is T;
        }

        public void Save(object instance)
        {
            foreach (var instruction in _instructions) instruction.Save((T)instance);
        }

        public void Restore(object instance)
        {
            foreach (var instruction in _instructions) instruction.Restore((T)instance);
        }
    }

    public static class StorageHandlerExtensions
    {
        /// <summary>Keeps which of a conductor's items is active, by its index.</summary>
        public static StorageInstruction<T> ActiveItemIndex<T>(this StorageHandler<T> handler) where T : IParent, IHaveActiveItem
        {
            return handler.AddInstruction(new StorageInstruction<T>
            {
                Key = typeof(T).FullName + ".ActiveItemIndex",
                Get = instance => instance.GetChildren().Cast<object>().ToList().IndexOf(instance.ActiveItem),
                Set = (instance, value) =>
                {
                    var item = instance.GetChildren().Cast<object>().ElementAtOrDefault((int)value);
                    if (item != null) instance.ActiveItem = item;
                }
            });
        }
    }

    /// <summary>
    /// Restores each instance the container builds from its handler's storage; saves the live ones
    /// when the app is deactivated or closed, and restores them when it is activated without its
    /// instance kept in memory.
    /// </summary>
    public class StorageCoordinator
    {
        private readonly PhoneContainer _container;
        private readonly List<IStorageHandler> _handlers = new List<IStorageHandler>();
        private readonly List<WeakReference> _instances = new List<WeakReference>();

        public StorageCoordinator(PhoneContainer container)
        {
            _container = container;
        }

        public void Start()
        {
            _handlers.AddRange(_container.GetAllInstances(typeof(IStorageHandler)).Cast<IStorageHandler>());
            foreach (var handler in _handlers) handler.Configure();
            _container.Activated += instance =>
            {
                var handler = _handlers.FirstOrDefault(h => h.Handles(instance));
                if (handler == null) return;
                _instances.Add(new WeakReference(instance));
                handler.Restore(instance);
            };
            var service = PhoneApplicationService.Current;
            service.Deactivated += (s, e) => Each(h => h.Save);
            service.Closing += (s, e) => Each(h => h.Save);
            service.Activated += (s, e) =>
            {
                if (!e.IsApplicationInstancePreserved) Each(h => h.Restore);
            };
        }

        private void Each(Func<IStorageHandler, System.Action<object>> action)
        {
            _instances.RemoveAll(r => !r.IsAlive);
            foreach (var instance in _instances.Select(r => r.Target).Where(i => i != null).ToList())
                action(_handlers.First(h => h.Handles(instance)))(instance);
        }
    }
}
