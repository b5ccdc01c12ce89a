/*
 * Runs the main pivot page: it owns six child screens, keeps the application bar in step with
 * player and sign-in state, and drives library synchronization. OnViewAttached must run before any
 * state refresh, because SetButtonStates writes to the play/pause button and sign-in menu item it
 * takes from the view's application bar. OnActivate subscribes to player state changes and
 * OnDeactivate unsubscribes, so icons and Can* guards follow playback only while the page is
 * active. Sync and art refresh set IsRefreshing, which disables the non-playback commands through
 * their Can* guards, and they turn off idle detection while the work runs.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Caliburn.Micro;
using Fensalix.App.Framework;
using Fensalix.App.Models;
using Fensalix.App.Services;
using Fensalix.App.Views;
using Fensalix.Core.Services;

namespace Fensalix.App.ViewModels
{
    public class MainPageViewModel : ExtendedConductor<IScreen>
    {
        /// <summary>
        /// Backing field for IsRefreshing; true while a sync or album art refresh is running.
        /// </summary>
        private bool _isRefreshing;

        /// <summary>
        /// The page hosting this view model, taken from the navigation service's current content at
        /// construction.
        /// </summary>
        public PhoneApplicationPage PhoneApplicationPage { get; set; }

        public MainPageViewModel() { }

        public MainPageViewModel(IPhoneService phoneService, 
                                INavigationService navigationService,
                                IProgressService progressService, 
                                IBusyWatcher busyWatcher,
                                ISharedData sharedData,
                                IAuthService authService,
                                ISyncService syncService,
                                IMusicManager musicManager,
                                ArtistsViewModel artistsViewModel,
                                AlbumsViewModel albumsViewModel,
                                SongsViewModel songsViewModel,
                                PlaylistsViewModel playlistsViewModel,
                                GenresViewModel genresViewModel,
                                SearchViewModel searchViewModel)
            : base(phoneService, navigationService, progressService, busyWatcher, sharedData, authService, syncService, musicManager)
        {
            // Pivot items are added in this order, but Search finds its screen by DisplayName
            // rather than position, so the search view model must report the display name
            // "search".
            Items.Add(artistsViewModel);
            Items.Add(albumsViewModel);
            Items.Add(songsViewModel);
            Items.Add(playlistsViewModel);
            Items.Add(genresViewModel);
            Items.Add(searchViewModel);

            // The current navigation content must be a PhoneApplicationPage here; otherwise the
            // cast yields null and the BackKeyPress subscription throws NullReferenceException.
            PhoneApplicationPage = NavigationService.CurrentContent as PhoneApplicationPage;
            PhoneApplicationPage.BackKeyPress += PhoneApplicationPageBackKeyPress;
        }

        /// <summary>
        /// Only records in shared data that the back key was pressed on the main page; it does not
        /// cancel the navigation.
        /// </summary>
        void PhoneApplicationPageBackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SharedData.IsMainBackKeyPress = true;
        }

        /// <summary>
        /// When true, OnViewLoaded offers a first-run full sync once authorization succeeds.
        /// </summary>
        public bool PromptForRefresh { get; set; }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            // Every assignment re-evaluates button state, even when the value is unchanged, so
            // guards and icons refresh at the start and end of each long operation.
            set
            {
                _isRefreshing = value;
                SetButtonStates();
            }
        }

        /// <summary>
        /// Both are captured in OnViewAttached; SetButtonStates dereferences them, so they must be
        /// set before it runs.
        /// </summary>
        public AppBarButton PlayPauseButton { get; set; }
        public AppBarMenuItem SignInOutMenuItem { get; set; }

        /// <summary>
        /// Playback commands are enabled while playing, or while paused only if signed in; when
        /// stopped they stay disabled. For example, Paused with IsAuthed false gives false.
        /// </summary>
        public bool CanPlayPause
        {
            get { return PlayerState == PlayState.Playing || (PlayerState == PlayState.Paused && AuthService.IsAuthed); }
        }

        /// <summary>
        /// Same rule as CanPlayPause.
        /// </summary>
        public bool CanSkipNext
        {
            get { return PlayerState == PlayState.Playing || (PlayerState == PlayState.Paused && AuthService.IsAuthed); }
        }

        /// <summary>
        /// Non-playback commands depend only on IsRefreshing, so they become unavailable for the
        /// whole of a sync or art refresh.
        /// </summary>
        public bool CanRefreshAll
        {
            get { return !IsRefreshing; }
        }

        public bool CanSearch
        {
            get { return !IsRefreshing; }
        }

        public bool CanNowPlaying
        {
            get { return PlayerState == PlayState.Playing || (PlayerState == PlayState.Paused && AuthService.IsAuthed); }
        }

        public bool CanSettings
        {
            get { return !IsRefreshing; }
        }

        public bool CanRefreshArt
        {
            get { return !IsRefreshing; }
        }

        public bool CanAbout
        {
            get { return !IsRefreshing; }
        }

        public bool CanSignInOut
        {
            get { return !IsRefreshing; }
        }

        /// <summary>
        /// Called on player state changes, and also directly from OnActivate with null arguments to
        /// apply the current state at once.
        /// </summary>
        private void InstancePlayStateChanged(object sender, EventArgs e)
        {
            SetButtonStates();
        }

        /// <summary>
        /// Shows a message when there is no network; callers stop when this returns false.
        /// </summary>
        private static bool EnsureInternetAvailable()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                MessageBox.Show("No internet connection available, please try again later.");
                return false;
            }

            return true;
        }

        private void SetButtonStates()
        {
            // Paused and Stopped share the play icon; any other state leaves the current icon as
            // it is.
            switch (PlayerState)
            {
                case PlayState.Playing:
                    PlayPauseButton.IconUri = new Uri("/Assets/Images/pause.png", UriKind.Relative);
                    break;
                case PlayState.Paused:
                    PlayPauseButton.IconUri = new Uri("/Assets/Images/play_dark.png", UriKind.Relative);
                    break;
                case PlayState.Stopped:
                    PlayPauseButton.IconUri = new Uri("/Assets/Images/play_dark.png", UriKind.Relative);
                    break;
            }

            // The label reflects sign-in state at this moment, so code that changes that state
            // calls this method afterwards.
            SignInOutMenuItem.Text = AuthService.IsAuthed ? "sign out" : "sign in";

            // Raising these notifications makes Caliburn re-query each Can* guard and enable or
            // disable the bound controls.
            NotifyOfPropertyChange(() => CanPlayPause);
            NotifyOfPropertyChange(() => CanSkipNext);
            NotifyOfPropertyChange(() => CanRefreshAll);
            NotifyOfPropertyChange(() => CanSearch);
            NotifyOfPropertyChange(() => CanNowPlaying);
            NotifyOfPropertyChange(() => CanSettings);
            NotifyOfPropertyChange(() => CanRefreshArt);
            NotifyOfPropertyChange(() => CanAbout);
            NotifyOfPropertyChange(() => CanSignInOut);
        }

        /// <summary>
        /// Playing pauses only if the player reports it can pause; Paused resumes.
        /// </summary>
        public void PlayPause()
        {
            switch (this.PlayerState)
            {
                case PlayState.Playing:
                    if (Player.CanPause)
                    {
                        Player.Pause();
                    }
                    break;

                case PlayState.Paused:
                    Player.Play();
                    break;

                case PlayState.Stopped:
                    Player.Stop();
                    break;
            }
        }

        public void SkipNext()
        {
            Player.SkipNext();
        }

        /// <summary>
        /// Button action; runs the full sync with a confirmation prompt.
        /// </summary>
        public void RefreshAll()
        {
            ProcessRefreshAll();
        }

        /// <summary>
        /// Order: connectivity check, optional confirmation, authorization, track sync, saving the
        /// new request time and any new token, playlist sync, reload of the active screen, then an
        /// optional art refresh. Being async void, callers cannot await it.
        /// </summary>
        public async void ProcessRefreshAll(bool prompt = true)
        {
            if (EnsureInternetAvailable())
            {
                if (prompt)
                {
                    var result = MessageBox.Show("Are you sure you would like synchronize now?", "Synchronize", MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.Cancel)
                        return;
                }

                // If authorization fails nothing happens and IsRefreshing stays false.
                if (await AuthService.EnsureAuthorized())
                {
                    IsRefreshing = true;

                    // Keeps the phone from locking on user idle during the long sync; re-enabled
                    // below after both success and a caught failure.
                    PhoneService.UserIdleDetectionMode = IdleDetectionMode.Disabled;

                    try
                    {
                        // Track sync runs on a background task using the stored token, sid and
                        // last request time.
                        var syncResponse = await TaskEx.RunEx(() => SyncService.SyncAllTracksAsync(AuthService.AuthToken, AuthService.Sid, AuthService.RequestTime));

                        // The returned request time is always kept, while the token is replaced
                        // only when a non-empty one comes back; both are persisted before the
                        // playlist sync starts.
                        AuthService.RequestTime = syncResponse.RequestTime;
                        if (!string.IsNullOrEmpty(syncResponse.AuthToken))
                            AuthService.AuthToken = syncResponse.AuthToken;
                        AuthService.SaveAuthInfo();

                        await TaskEx.RunEx(() => SyncService.SyncPlaylistsAsync(AuthService.AuthToken, AuthService.Sid));

                        // Only the active pivot item is reloaded, and only if it implements
                        // ILoadData.
                        var viewModel = ActiveItem as ILoadData;
                        if (viewModel != null)
                            viewModel.LoadData();

                        // Album art is offered as a separate step; declining it still completes
                        // the sync normally.
                        if (MessageBox.Show("Would you like to refresh album art now?", "Refresh Album Art",
                                        MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            await TaskEx.RunEx(() => SyncService.SyncAlbumArtAsync());
                        }

                    }
                    catch (System.Exception)
                    {
                        // Any exception from the track, playlist, save, reload or art steps lands
                        // here, and the steps after it are skipped.
                        MessageBox.Show("Unable to sync at this time, please try again later.", "Synchronize", MessageBoxButton.OK);
                    }

                    // Reached after both success and a caught failure, so idle detection and the
                    // refresh flag are reset either way.
                    PhoneService.UserIdleDetectionMode = IdleDetectionMode.Enabled;

                    IsRefreshing = false;
                }
            }
        }

        public void Search()
        {
            // Single throws if no screen, or more than one, has the display name "search".
            var screen = Items.Single(s => s.DisplayName == "search");
            // Passing false keeps the previously active screen open instead of closing it.
            ChangeActiveItem(screen, false);
        }

        public void NowPlaying()
        {
            NavigationService.UriFor<PlaySongPageViewModel>().Navigate();
        }

        public void Settings()
        {
            NavigationService.UriFor<SettingsPageViewModel>().Navigate();
        }

        /// <summary>
        /// Follows the sync pattern: connectivity check, confirmation, then IsRefreshing and
        /// disabled idle detection bracket the art sync, with failures shown in a message box. No
        /// authorization is requested here.
        /// </summary>
        public async void RefreshArt()
        {
            if (EnsureInternetAvailable())
            {
                var result = MessageBox.Show("Would you like to refresh album art now?", "Refresh Album Art", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.Cancel)
                    return;

                IsRefreshing = true;
                PhoneService.UserIdleDetectionMode = IdleDetectionMode.Disabled;

                try
                {
                    await TaskEx.RunEx(() => SyncService.SyncAlbumArtAsync());
                }
                catch (Exception)
                {
                    MessageBox.Show("Unable to refresh album art at this time, please try again later.", "Refresh Album Art", MessageBoxButton.OK);    
                }

                PhoneService.UserIdleDetectionMode = IdleDetectionMode.Enabled;
                IsRefreshing = false;
            }
        }

        public void About()
        {
            // Navigates to an about page in a separate assembly, addressed by a component URI.
            NavigationService.Navigate(new Uri("/YourLastAboutDialog;component/AboutPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Signed in: confirm, stop any playing or paused track, then sign out. Signed out: require
        /// connectivity and run authorization; the early returns skip the button refresh because
        /// the status has not changed.
        /// </summary>
        public async void SignInOut()
        {
            if (AuthService.IsAuthed)
            {
                var result = MessageBox.Show("Are you sure you would like to sign out?", "Sign out", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.Cancel)
                    return;

                if (PlayerState == PlayState.Playing ||
                    PlayerState == PlayState.Paused)
                {
                    Player.Stop();
                }

                AuthService.SignOut();
            }
            else
            {
                if (!EnsureInternetAvailable())
                    return;

                if (!await AuthService.EnsureAuthorized())
                    return;
            }

            SetButtonStates();
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            // Only a MainPage view is accepted; any other view type throws.
            var singlePivotPage = view as MainPage;
            if (singlePivotPage == null)
                throw new ArgumentNullException("view");

            // Without an application bar, the button and menu item stay unset.
            if (singlePivotPage.ApplicationBar == null)
                return;

            // Relies on fixed positions: play/pause is the first button and sign in/out is the
            // fifth menu item; reordering the bar in the view, or a different control type there,
            // leaves these null.
            PlayPauseButton = singlePivotPage.ApplicationBar.Buttons[0] as AppBarButton;
            SignInOutMenuItem = singlePivotPage.ApplicationBar.MenuItems[4] as AppBarMenuItem;
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // Subscribed on each activation and removed in OnDeactivate, so handlers do not pile
            // up across activations.
            Player.PlayStateChanged += InstancePlayStateChanged;
            // Applies the current play state now instead of waiting for the next change.
            InstancePlayStateChanged(this, null);
        }

        protected override async void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            // Short-circuit evaluation means authorization runs only when PromptForRefresh is set.
            if (PromptForRefresh && await AuthService.EnsureAuthorized())
            {
                // The menu says sign out even when the sync is declined.
                SetButtonStates();
                // Any answer but Cancel starts the sync; prompt is false because this dialog has
                // already asked.
                if (MessageBox.Show("This appears to be the first time you have run Gooroovster, would you like to synchronize all your songs and playlists now?", "Synchronize", MessageBoxButton.OKCancel) != MessageBoxResult.Cancel)
                    ProcessRefreshAll(false);
            }
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);

            // Unsubscribes so a deactivated page stops reacting to player state changes.
            Player.PlayStateChanged -= InstancePlayStateChanged;
        }
    }
}
