// Stand-in for Caliburn.Micro's PhoneBootstrapper: starts the framework from the app's resources.
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Caliburn.Micro
{
    public class PhoneBootstrapper
    {
        /// <summary>
        /// Made while App.xaml is built: hooks the application's and a new phone service's events,
        /// makes the root frame the app's root visual, sets IoC and runs Configure.
        /// </summary>
        public PhoneBootstrapper()
        {
            if (Execute.InDesignMode) return;
            var application = Application.Current;
            var phoneService = new PhoneApplicationService();
            application.ApplicationLifetimeObjects.Add(phoneService);
            phoneService.Launching += OnLaunch;
            phoneService.Activated += OnActivate;
            phoneService.Deactivated += OnDeactivate;
            phoneService.Closing += OnClose;
            application.Startup += OnStartup;
            application.UnhandledException += OnUnhandledException;
            application.RootVisual = RootFrame = CreatePhoneApplicationFrame();
            if (!AssemblySource.Instance.Contains(GetType().Assembly)) AssemblySource.Instance.Add(GetType().Assembly);
            // Only IoC.GetInstance is wired here. Caliburn.Micro's bootstrapper also points
            // IoC.GetAllInstances and IoC.BuildUp at these overrides, so those two stay unused in
            // this stub.
            IoC.GetInstance = GetInstance;
            Configure();
        }

        public PhoneApplicationFrame RootFrame { get; private set; }

        protected virtual PhoneApplicationFrame CreatePhoneApplicationFrame() { return new PhoneApplicationFrame(); }
        protected virtual void Configure() { }
        protected virtual object GetInstance(Type service, string key) { return Activator.CreateInstance(service); }
        protected virtual IEnumerable<object> GetAllInstances(Type service) { return new[] { Activator.CreateInstance(service) }; }
        protected virtual void BuildUp(object instance) { }
        protected virtual void OnStartup(object sender, StartupEventArgs e) { }
        protected virtual void OnUnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e) { }
        protected virtual void OnLaunch(object sender, LaunchingEventArgs e) { }
        protected virtual void OnActivate(object sender, ActivatedEventArgs e) { }
        protected virtual void OnDeactivate(object sender, DeactivatedEventArgs e) { }
        protected virtual void OnClose(object sender, ClosingEventArgs e) { }
    }
}
