/*
 * Settings page. On activation it loads IgnoreTheAndA from the stored app settings, and on every
 * deactivation it writes the value back. The page also offers three maintenance actions, each
 * behind an OK/Cancel prompt: resetting the last sync time, deleting album art under
 * /Shared/Media, and deleting artist art under /ArtistArt/. While an action runs, IsBusy is true.
 * The Can properties follow Caliburn's guard naming, so each action's control is disabled while
 * any of them is busy.
 */
namespace Fensalix.App.ViewModels
{
    using System.Windows;
    using Caliburn.Micro;
    using Framework;
    using Fensalix.Core;
    using Fensalix.Core.Model;
    using Services;

    public class GeneralSettingsViewModel : Screen
    {
        private bool _ignoreTheAndA;
        private bool _isBusy;

        public GeneralSettingsViewModel()
        {
            DisplayName = "general";
        }

        public GeneralSettingsViewModel(
            IProgressService progressService, 
            IAuthService authService)
        {
            ProgressService = progressService;
            AuthService = authService;
            DisplayName = "general";
        }

        public IProgressService ProgressService { get; set; }

        public IAuthService AuthService { get; set; }

        public AppSettings AppSettings { get; set; }

        public bool IgnoreTheAndA
        {
            get
            {
                return _ignoreTheAndA;
            }
            set
            {
                _ignoreTheAndA = value;
                NotifyOfPropertyChange(() => IgnoreTheAndA);
            }
        }

        /// <summary>
        /// The three Can guards are derived from this value, so the setter raises change
        /// notifications for them as well.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
                NotifyOfPropertyChange(() => CanResetLastSyncTime);
                NotifyOfPropertyChange(() => CanDeleteAlbumArt);
                NotifyOfPropertyChange(() => CanDeleteArtistArt);
            }
        }

        public bool CanResetLastSyncTime
        {
            get { return !IsBusy; }
        }

        public bool CanDeleteAlbumArt
        {
            get { return !IsBusy; }
        }

        public bool CanDeleteArtistArt
        {
            get { return !IsBusy; }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            LoadSettings();
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            SaveSettings();
        }

        public void ResetLastSyncTime()
        {
            // Only Cancel aborts the action; OK continues with the reset.
            var result = MessageBox.Show("Are you sure you would like to reset the last sync time?", "Reset Last Sync Time", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.Cancel)
            {
                return;
            }

            IsBusy = true;

            // Setting RequestTime to 0 and saving it through AuthService is what performs the
            // reset.
            AuthService.RequestTime = 0;
            AuthService.SaveAuthInfo();

            MessageBox.Show("Last sync time has been reset.", "Reset Last Sync Time", MessageBoxButton.OK);
            IsBusy = false;
        }

        public async void DeleteAlbumArt()
        {
            var result = MessageBox.Show("Are you sure you would like to delete all album art?", "Delete Album Art", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.Cancel)
            {
                return;
            }

            IsBusy = true;
            ProgressService.Show(true, "deleting album art");

            // The files are deleted on a background task. The code after the await runs only once
            // that task has finished.
            await TaskEx.Run(() => Helper.DeleteFiles("/Shared/Media"));

            MessageBox.Show("Album art deleted.", "Delete Album Art", MessageBoxButton.OK);

            ProgressService.Hide();
            IsBusy = false;
        }


        public async void DeleteArtistArt()
        {
            var result = MessageBox.Show("Are you sure you would like to delete all artist art?", "Delete Artist Art", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.Cancel)
            {
                return;
            }

            IsBusy = true;
            ProgressService.Show(true, "deleting artist art");

            // This is the same sequence as DeleteAlbumArt, with a different folder and message.
            await TaskEx.Run(() => Helper.DeleteFiles("/ArtistArt/"));

            MessageBox.Show("Artist art deleted.", "Delete Artist Art", MessageBoxButton.OK);

            ProgressService.Hide();
            IsBusy = false;
        }

        private void LoadSettings()
        {
            // A full copy of the settings is kept, but SaveSettings reads it again before writing.
            AppSettings = Helper.GetAppSettings();

            IgnoreTheAndA = AppSettings.IgnoreTheAndA;
        }

        private void SaveSettings()
        {
            // Read afresh, so a reset sync time or a track change meanwhile is not written over.
            AppSettings = Helper.GetAppSettings();
            // Only IgnoreTheAndA is overwritten. Every other setting keeps the value that was just
            // read.
            AppSettings.IgnoreTheAndA = IgnoreTheAndA;

            Helper.SaveAppSettings(AppSettings);
        }
    }
}
