// Stand-in for Caliburn.Micro's phone navigation (INavigationService, FrameAdapter, UriFor) and IPhoneService.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Caliburn.Micro
{
    public interface INavigationService
    {
        event NavigatingCancelEventHandler Navigating;
        object CurrentContent { get; }
        bool Navigate(Uri source);
        void GoBack();
    }

    /// <summary>
    /// Navigation over a frame. Leaving a page deactivates its view model (closing it on the way
    /// back); arriving at one gets its view model, fills it from the query string, binds and
    /// activates it.
    /// </summary>
    public class FrameAdapter : INavigationService
    {
        private readonly Frame _frame;

        public FrameAdapter(Frame frame)
        {
            _frame = frame;
            _frame.Navigating += OnNavigating;
            _frame.Navigated += OnNavigated;
        }

        /// <summary>Raised before the adapter deactivates the page's view model; may cancel.</summary>
        public event NavigatingCancelEventHandler Navigating;

        public object CurrentContent
        {
            get { return _frame.Content; }
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }

        public void GoBack()
        {
            _frame.GoBack();
        }

        private void OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            var handler = Navigating;
            if (handler != null) handler(sender, e);
            var page = _frame.Content as FrameworkElement;
            // Caliburn.Micro's FrameAdapter first asks a view model that implements IGuardClose
            // whether it may close, and can cancel the navigation; this stub deactivates the view
            // model without asking.
            if (!e.Cancel && page != null) ScreenExtensions.TryDeactivate(page.DataContext, e.NavigationMode == NavigationMode.Back);
        }

        private void OnNavigated(object sender, NavigationEventArgs e)
        {
            var page = e.Content as Page;
            if (e.Uri.IsAbsoluteUri || page == null) return;
            var viewModel = ViewModelLocator.LocateForView(page);
            if (viewModel == null) return;
            foreach (var pair in page.NavigationContext.QueryString)
            {
                var property = viewModel.GetType().GetProperty(pair.Key);
                if (property != null && property.CanWrite) property.SetValue(viewModel, MessageBinder.CoerceValue(property.PropertyType, pair.Value), null);
            }
            ViewModelBinder.Bind(viewModel, page, null);
            ScreenExtensions.TryActivate(viewModel);
        }
    }

    /// <summary>Builds a view model's page URI with its parameters, and navigates to it.</summary>
    public class UriBuilder<TViewModel>
    {
        private readonly Dictionary<string, string> _queryString = new Dictionary<string, string>();
        private INavigationService _navigationService;

        public UriBuilder<TViewModel> AttachTo(INavigationService navigationService)
        {
            _navigationService = navigationService;
            return this;
        }

        public UriBuilder<TViewModel> WithParam<TValue>(Expression<Func<TViewModel, TValue>> property, TValue value)
        {
            if (value != null) _queryString[property.GetMemberInfo().Name] = Convert.ToString(value, CultureInfo.InvariantCulture);
            return this;
        }

        public void Navigate()
        {
            _navigationService.Navigate(BuildUri());
        }

        /// <summary>"/Views/X.xaml?P=v&amp;..." for ViewModels.XViewModel (with ";component" from another assembly).</summary>
        public Uri BuildUri()
        {
            var viewType = ViewLocator.LocateTypeForModelType(typeof(TViewModel));
            if (viewType == null) throw new InvalidOperationException("No view was found for " + typeof(TViewModel).FullName + ".");
            var assembly = viewType.Assembly.GetName().Name;
            var path = viewType.FullName.Substring(viewType.FullName.StartsWith(assembly + ".") ? assembly.Length : 0).Replace('.', '/') + ".xaml";
            if (Application.Current != null && Application.Current.GetType().Assembly != viewType.Assembly) path = "/" + assembly + ";component" + path;
            var query = string.Join("&", _queryString.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)).ToArray());
            return new Uri(path + (query.Length > 0 ? "?" + query : ""), UriKind.Relative);
        }
    }

    public static class NavigationExtensions
    {
        public static UriBuilder<TViewModel> UriFor<TViewModel>(this INavigationService navigationService)
        {
            return new UriBuilder<TViewModel>().AttachTo(navigationService);
        }
    }

    public interface IPhoneService
    {
        IDictionary<string, object> State { get; }
        IdleDetectionMode UserIdleDetectionMode { get; set; }
    }

    public class PhoneApplicationServiceAdapter : IPhoneService
    {
        private readonly PhoneApplicationService _service;

        public PhoneApplicationServiceAdapter(PhoneApplicationService service)
        {
            _service = service;
        }

        public IDictionary<string, object> State
        {
            get { return _service.State; }
        }

        public IdleDetectionMode UserIdleDetectionMode
        {
            get { return _service.UserIdleDetectionMode; }
            set { _service.UserIdleDetectionMode = value; }
        }
    }
}
