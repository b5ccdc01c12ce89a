// Stand-in for Caliburn.Micro's SimpleContainer and the phone's PhoneContainer.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Caliburn.Micro
{
    /// <summary>Registrations by service type and key; instances built with the greediest constructor.</summary>
    public class SimpleContainer
    {
        private readonly List<Entry> _entries = new List<Entry>();

        private class Entry : List<Func<SimpleContainer, object>>
        {
            public Type Service;
            public string Key;
        }

        /// <summary>Raised with each instance the container builds.</summary>
        public event System.Action<object> Activated;

        public void RegisterInstance(Type service, string key, object implementation)
        {
            RegisterHandler(service, key, c => implementation);
        }

        public void RegisterPerRequest(Type service, string key, Type implementation)
        {
            RegisterHandler(service, key, c => c.BuildInstance(implementation));
        }

        public void RegisterSingleton(Type service, string key, Type implementation)
        {
            object singleton = null;
            RegisterHandler(service, key, c => singleton ?? (singleton = c.BuildInstance(implementation)));
        }

        public void RegisterHandler(Type service, string key, Func<SimpleContainer, object> handler)
        {
            var entry = _entries.FirstOrDefault(e => e.Service == service && e.Key == key);
            if (entry == null) _entries.Add(entry = new Entry { Service = service, Key = key });
            entry.Add(handler);
        }

        public SimpleContainer Singleton<TService, TImplementation>() where TImplementation : TService
        {
            RegisterSingleton(typeof(TService), null, typeof(TImplementation));
            return this;
        }

        public SimpleContainer PerRequest<TImplementation>()
        {
            return PerRequest<TImplementation, TImplementation>();
        }

        public SimpleContainer PerRequest<TService, TImplementation>() where TImplementation : TService
        {
            RegisterPerRequest(typeof(TService), null, typeof(TImplementation));
            return this;
        }

        /// <summary>The registered instance (the last registration wins); null when none.</summary>
        public object GetInstance(Type service, string key)
        {
            var entry = GetEntry(service, key);
            // This stub takes the last handler when a service and key have several;
            // Caliburn.Micro's SimpleContainer calls Single on them and throws instead.
            return entry == null ? null : entry.Last()(this);
        }

        public IEnumerable<object> GetAllInstances(Type service)
        {
            var entry = GetEntry(service, null);
            return entry == null ? new object[0] : entry.Select(e => e(this)).ToArray();
        }

        /// <summary>Sets the instance's public interface-typed properties the container can fill.</summary>
        public void BuildUp(object instance)
        {
            foreach (var property in instance.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.PropertyType.IsInterface))
            {
                var value = GetAllInstances(property.PropertyType).FirstOrDefault();
                if (value != null) property.SetValue(instance, value, null);
            }
        }

        protected object BuildInstance(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var instance = constructor.Invoke(constructor.GetParameters().Select(p => GetInstance(p.ParameterType, null)).ToArray());
            var handler = Activated;
            if (handler != null) handler(instance);
            return instance;
        }

        private Entry GetEntry(Type service, string key)
        {
            return _entries.FirstOrDefault(e => (service == null || e.Service == service) && e.Key == key)
                ?? (key == null ? _entries.FirstOrDefault(e => e.Service == service) : null);
        }
    }

    /// <summary>A SimpleContainer that knows the phone's services.</summary>
    public class PhoneContainer : SimpleContainer
    {
        private readonly PhoneApplicationFrame _rootFrame;

        public PhoneContainer(PhoneApplicationFrame rootFrame)
        {
            _rootFrame = rootFrame;
        }

        /// <summary>
        /// Registers the container, navigation over the root frame, the phone service, the storage
        /// handlers of AssemblySource and the storage coordinator, started at once. No tilt effect
        /// is drawn here, so suppressTilt changes nothing.
        /// </summary>
        public void RegisterPhoneServices(bool suppressTilt = false)
        {
            RegisterInstance(typeof(SimpleContainer), null, this);
            RegisterInstance(typeof(PhoneContainer), null, this);
            RegisterInstance(typeof(INavigationService), null, new FrameAdapter(_rootFrame));
            RegisterInstance(typeof(IPhoneService), null, new PhoneApplicationServiceAdapter(PhoneApplicationService.Current));
            foreach (var handler in AssemblySource.Instance.SelectMany(a => a.GetTypes()).Where(t => typeof(IStorageHandler).IsAssignableFrom(t) && !t.IsAbstract))
                RegisterSingleton(typeof(IStorageHandler), null, handler);
            RegisterSingleton(typeof(StorageCoordinator), null, typeof(StorageCoordinator));
            ((StorageCoordinator)GetInstance(typeof(StorageCoordinator), null)).Start();
        }
    }
}
