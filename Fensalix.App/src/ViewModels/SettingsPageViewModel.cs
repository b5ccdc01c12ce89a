/*
 * A settings page conductor that passes its services to the ExtendedConductor base. It holds one
 * child screen, the general settings view model, and a bindable Header string.
 */
namespace Fensalix.App.ViewModels
{
    using Caliburn.Micro;

    using Fensalix.App.Framework;
    using Fensalix.App.Models;
    using Fensalix.App.Services;
    using Fensalix.Core.Services;

    public class SettingsPageViewModel : ExtendedConductor<IScreen>
    {
        #region Fields

        private string _header;

        #endregion

        #region Constructors and Destructors

        public SettingsPageViewModel(
            IPhoneService phoneService,
            INavigationService navigationService,
            IProgressService progressService,
            IBusyWatcher busyWatcher,
            ISharedData sharedData,
            IAuthService authService,
            ISyncService syncService,
            IMusicManager musicManager,
            GeneralSettingsViewModel generalSettingsViewModel)
            : base(phoneService, navigationService, progressService, busyWatcher, sharedData, authService, syncService, musicManager)
        {
            DisplayName = "settings";
            // The child is added to Items in the constructor, so it is present before the page is
            // first activated.
            Items.Add(generalSettingsViewModel);
        }

        #endregion

        #region Public Properties

        public string Header
        {
            get
            {
                return _header;
            }

            set
            {
                _header = value;
                // Change notification is raised on every set, even when the value is unchanged.
                NotifyOfPropertyChange(() => Header);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only calls the base, so activation behaves exactly as in ExtendedConductor.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
        }

        #endregion
    }
}
