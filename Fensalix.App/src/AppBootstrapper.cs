/*
 * Sets up the phone app at launch: Configure builds the PhoneContainer, registers shared services
 * as singletons and each page's view model per request, and fills SharedData with licence and ad
 * settings. OnStartup compares the saved settings with the assembly version and rebuilds the local
 * database on a first run or after an update, raising PromptForRefresh. The first navigation to
 * the main page is intercepted once, so that a launch from now playing, history or a pinned tile
 * can rebuild a playlist and open the playing page instead. GetInstance, GetAllInstances and
 * BuildUp hand every Caliburn lookup to PhoneContainer, so it has to exist before any service is
 * resolved.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using Caliburn.Micro;
using Fensalix.App.Framework;
using Fensalix.App.Framework.Controls;
using Fensalix.App.Models;
using Fensalix.App.Services;
using Fensalix.App.ViewModels;
using Fensalix.Core;
using Fensalix.Core.Extensions;
using Fensalix.Core.Model;
using Fensalix.Core.Services;
using Fensalix.Google;
using Fensalix.Zune;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Reminders;

namespace Fensalix.App
{
    public class AppBootstrapper : PhoneBootstrapper
    {
        /// <summary>
        /// Shared by the whole class and read once in Configure to decide whether the app runs as a
        /// trial.
        /// </summary>
        private static readonly LicenseInformation LicenseInfo = new LicenseInformation();

        public PhoneContainer PhoneContainer { get; private set; }

        public INavigationService NavigationService { get; private set; }

        public IProgressService ProgressService { get; private set; }

        public ISharedData SharedData { get; private set; }

        public IMusicManager MusicManager { get; private set; }

        /// <summary>
        /// Set by OnStartup when the database was rebuilt, and passed as a parameter to the main
        /// page view model when the launch navigation is redirected there.
        /// </summary>
        public bool PromptForRefresh { get; set; }

        /// <summary>
        /// Player, PlayerState and AudioTrack read the BackgroundAudioPlayer singleton on each
        /// access, so they report current playback rather than a stored snapshot.
        /// </summary>
        public BackgroundAudioPlayer Player
        {
            get
            {
                return BackgroundAudioPlayer.Instance;
            }
        }

        public PlayState PlayerState
        {
            get
            {
                return BackgroundAudioPlayer.Instance.PlayerState;
            }
        }

        public AudioTrack AudioTrack
        {
            get
            {
                return BackgroundAudioPlayer.Instance.Track;
            }
        }

        protected override void Configure()
        {

            #region Telerik Controls Diagnostics
            
            const string messageText = "The application has encountered a problem.  We are sorry for the inconvenience." + 
                                       "\r\n" + 
                                       "\r\n" +
                                       "Would you like to notify the application developers and send the error report?  " +
                                       "This will help resolving the problem faster.";

            // With HandleUnhandledException set, RadDiagnostics catches unhandled exceptions and
            // shows this OK/Cancel box offering to email a report; Init starts the monitoring.
            var diagnostics = new RadDiagnostics
            {
                EmailTo = "support@musicplayer.example",
                HandleUnhandledException = true,
                MessageBoxInfo = new MessageBoxInfoModel
                {
                    Title = "Application Error",
                    Content = messageText,
                    Buttons = MessageBoxButtons.OKCancel
                }
            };
            diagnostics.Init();

            #endregion

            // Created first because GetInstance below delegates to PhoneContainer, so any resolve
            // before this line would hit a null container.
            PhoneContainer = new PhoneContainer(RootFrame);

            // Registers the framework's phone services, which include the INavigationService
            // resolved below without being registered explicitly here.
            PhoneContainer.RegisterPhoneServices(suppressTilt: false);

            PhoneContainer.Singleton<IProgressService, ProgressService>();

            // Resolved at once so Activate can attach it to the root frame; because it is a
            // singleton, later consumers get this same instance.
            ProgressService = (IProgressService) GetInstance(typeof (IProgressService), null);
            ProgressService.Activate(RootFrame);

            PhoneContainer.Singleton<IBusyWatcher, BusyWatcher>();

            NavigationService = (INavigationService)GetInstance(typeof(INavigationService), null);

            // Hooked before the first page loads so the launch navigation to the main page reaches
            // NavigationServiceNavigating.
            NavigationService.Navigating += NavigationServiceNavigating;

            PhoneContainer.Singleton<ISharedData, SharedData>();

            SharedData = (ISharedData)GetInstance(typeof(ISharedData), null);
            // IsTrial comes from the Marketplace licence and selects which pair of ad identifiers
            // is stored below.
            SharedData.IsTrial = LicenseInfo.IsTrial();

            if (SharedData.IsTrial)
            {
                SharedData.ApplicationId = "YOUR_AD_APPLICATION_ID";
                SharedData.AdUnitId = "YOUR_AD_UNIT_ID";
            }
            else
            {
                SharedData.ApplicationId = "test_client";
                SharedData.AdUnitId = "Image480_80";
            }

            // Kept in a property because NavigationServiceNavigating uses it to start playlists on
            // launch.
            PhoneContainer.Singleton<IMusicManager, MusicManager>();

            MusicManager = (IMusicManager)GetInstance(typeof(IMusicManager), null);

            PhoneContainer.Singleton<IGoogleService, GoogleService>();

            PhoneContainer.Singleton<IAuthService, AuthService>();

            PhoneContainer.Singleton<ISyncService, SyncService>();

            // ZuneService and the view models are PerRequest, so each resolve yields a new
            // instance, while the services registered with Singleton here are shared.
            PhoneContainer.PerRequest<IZuneService, ZuneService>();

            PhoneContainer.Singleton<IRadWindowManager, RadWindowManager>();

            // Each page's view model is created fresh whenever it is resolved, so no view model
            // instance is reused between visits to its page.
            PhoneContainer.PerRequest<MainPageViewModel>();

            PhoneContainer.PerRequest<LoginViewModel>();

            PhoneContainer.PerRequest<ArtistsViewModel>();

            PhoneContainer.PerRequest<AlbumsViewModel>();

            PhoneContainer.PerRequest<SongsViewModel>();

            PhoneContainer.PerRequest<PlaylistsViewModel>();

            PhoneContainer.PerRequest<SearchViewModel>();

            PhoneContainer.PerRequest<SettingsPageViewModel>();

            PhoneContainer.PerRequest<Fensalix.App.ViewModels.GeneralSettingsViewModel>();

            PhoneContainer.PerRequest<ArtistDetailPageViewModel>();

            PhoneContainer.PerRequest<AlbumsDetailViewModel>();

            PhoneContainer.PerRequest<AlbumDetailPageViewModel>();

            PhoneContainer.PerRequest<SongsDetailViewModel>();

            PhoneContainer.PerRequest<PlaylistDetailPageViewModel>();

            PhoneContainer.PerRequest<PlaySongPageViewModel>();

            PhoneContainer.PerRequest<GenresViewModel>();

            PhoneContainer.PerRequest<GenreDetailPageViewModel>();

            // Runs during Configure so the conventions are in place before Caliburn binds any
            // view.
            AddCustomConventions();

            // Lets Telerik's interaction effects apply to jump lists, data-bound list box items
            // and ImageButton as well.
            InteractionEffectManager.AllowedTypes.Add(typeof (RadJumpList));
            InteractionEffectManager.AllowedTypes.Add(typeof (RadDataBoundListBoxItem));
            InteractionEffectManager.AllowedTypes.Add(typeof (ImageButton));
        }

        /// <summary>
        /// Replaces the default frame, so RootFrame is a Telerik RadPhoneApplicationFrame.
        /// </summary>
        protected override PhoneApplicationFrame CreatePhoneApplicationFrame()
        {
            return new RadPhoneApplicationFrame();
        }

        /// <summary>
        /// Chooses between a first run, a first run after an update and a normal start from the
        /// saved HasRunBefore flag and version; a saved version that differs from the assembly's
        /// takes the update branch, and a matching version changes nothing.
        /// </summary>
        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            base.OnStartup(sender, e);

            ApplicationUsageHelper.Init("1.7");

            // Does a first run check if an upgrade.
            var settings = Core.Helper.GetAppSettings();
            var assemblyVersion = Framework.Util.GetVersionNumber();

            if (!settings.HasRunBefore)
            {
                FirstRun();
                settings.HasRunBefore = true;
                settings.VersionNumber = assemblyVersion;
                Core.Helper.SaveAppSettings(settings);
                PromptForRefresh = true;
            }
            else if (settings.VersionNumber != assemblyVersion)
            {
                FirstRunAfterUpdate();
                // A new AppSettings replaces the loaded one, so every other saved setting falls
                // back to its default and only the version and HasRunBefore are carried over.
                settings = new AppSettings { VersionNumber = assemblyVersion, HasRunBefore = true };
                Core.Helper.SaveAppSettings(settings);
                PromptForRefresh = true;
            }
        }

        /// <summary>
        /// Deletes any existing database and creates a new empty one, so the end state is the same
        /// whether or not a database existed.
        /// </summary>
        private static void FirstRun()
        {
            // Remove things so all things get re-saved
            using (var dbContext = DbFactory.Get(true))
            {
                if (dbContext.DatabaseExists())
                {
                    dbContext.DeleteDatabase();
                    dbContext.CreateIfNotExists();
                }
                else
                {
                    dbContext.CreateIfNotExists();
                }
            }
        }

        /// <summary>
        /// Same rebuild as FirstRun, run when the saved version differs from the assembly version.
        /// </summary>
        private static void FirstRunAfterUpdate()
        {
            // Remove things so all things get re-saved

            using (var dbContext = DbFactory.Get(true))
            {
                if (dbContext.DatabaseExists())
                {
                    dbContext.DeleteDatabase();
                    dbContext.CreateIfNotExists();
                }
                else
                {
                    dbContext.CreateIfNotExists();
                }
            }
        }

        /// <summary>
        /// Marks SharedData as resuming whenever the app is reactivated; nothing in this class
        /// clears the flag again.
        /// </summary>
        protected override void OnActivate(object sender, ActivatedEventArgs e)
        {
            base.OnActivate(sender, e);

            SharedData.IsResuming = true;
        }

        /// <summary>
        /// Any URI not containing /MainPage.xaml passes through; the main-page navigation is
        /// cancelled and replaced by one queued on the dispatcher. For example,
        /// Location=History&amp;PlaylistType=Songs&amp;CurrentTrackNumber=3 is valid without Id, so
        /// playback is stopped, the playlist is rebuilt and the playing page opens, while a launch
        /// with no query falls through to the main page.
        /// </summary>
        private void NavigationServiceNavigating(object sender, NavigatingCancelEventArgs e)
        {
            if (!e.Uri.ToString().Contains("/MainPage.xaml")) return;

            e.Cancel = true;

            // Unsubscribed at once so the redirect below and every later navigation are not
            // intercepted again.
            NavigationService.Navigating -= NavigationServiceNavigating;

            var qsParams = e.Uri.ParseQueryString().ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            string location;
            string playlistType;
            string id;
            string currentTrackNumber;
            // When a key is missing, TryGetValue sets that out value to null and the values after
            // it stay empty.
            var valid = EnsureValidValues(qsParams, out location, out playlistType, out id, out currentTrackNumber);

            var settings = Core.Helper.GetAppSettings();
            // Shuffle and repeat preferences are restored into SharedData on every launch path,
            // before any playlist is set up.
            SharedData.IsShuffling = settings.IsShuffling;
            SharedData.RepeatFlag = settings.RepeatFlag;
            // Only these three launch locations start playback; an invalid or unknown query falls
            // through to the main page.
            if (location == "NowPlaying" || location == "History" || location == "PinToStart")
            {
                if (valid)
                {
                    MusicManager.InitPlaylistExternal(playlistType, id, currentTrackNumber);
                    if (location == "NowPlaying")
                    {
                        // From NowPlaying a paused track is resumed; from History or PinToStart
                        // playback is stopped if active and started again after the playlist has
                        // been re-initialised.
                        if (PlayerState == PlayState.Paused)
                        {
                            Player.Play();
                        }
                    }
                    else
                    {
                        if (PlayerState == PlayState.Playing || PlayerState == PlayState.Paused)
                        {
                            Player.Stop();
                        }
                        Player.Play();
                    }
                    // BeginInvoke defers the replacement navigation until the cancelled one has
                    // been handled, and the return skips the main-page fallback.
                    RootFrame.Dispatcher.BeginInvoke(() => NavigationService.UriFor<PlaySongPageViewModel>().WithParam(x => x.Location, location).Navigate());
                    return;
                }
            }
            // The fallback carries PromptForRefresh to the main page view model as a query
            // parameter.
            RootFrame.Dispatcher.BeginInvoke(() => NavigationService.UriFor<MainPageViewModel>().WithParam(x => x.PromptForRefresh, PromptForRefresh).Navigate());
        }

        /// <summary>
        /// Requires Location, PlaylistType and CurrentTrackNumber, while Id may be absent only when
        /// PlaylistType is Songs; returns false at the first missing key or on any exception.
        /// </summary>
        private static bool EnsureValidValues(IDictionary<string, string> parameters, out string location, out string playlistType, out string id, out string currentTrackNumber)
        {
            location = playlistType = id = currentTrackNumber = string.Empty;
            bool isPresent;
            try
            {
                isPresent = parameters.TryGetValue("Location", out location);
                if (!isPresent)
                {
                    return false;
                }

                isPresent = parameters.TryGetValue("PlaylistType", out playlistType);
                if (!isPresent)
                {
                    return false;
                }

                isPresent = parameters.TryGetValue("Id", out id);
                if (!isPresent && playlistType != "Songs")
                {
                    return false;
                }

                isPresent = parameters.TryGetValue("CurrentTrackNumber", out currentTrackNumber);
                if (!isPresent)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            // ReSharper disable RedundantIfElseBlock
            if (isPresent == false)
            {
                return false;
            }
            else
            {
                return true;
            }
            // ReSharper restore RedundantIfElseBlock
        }

        /// <summary>
        /// Caliburn resolves services and view models through these three overrides, each
        /// forwarding to PhoneContainer.
        /// </summary>
        protected override object GetInstance(Type service, string key)
        {
            return PhoneContainer.GetInstance(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return PhoneContainer.GetAllInstances(service);
        }

        protected override void BuildUp(object instance)
        {
            PhoneContainer.BuildUp(instance);
        }

        /// <summary>
        /// A Pivot binds ItemsSource by name like an ItemsControl and also wires SelectedItem and
        /// its header template; RadContextMenuItem actions fire on Tapped with DataContext as the
        /// parameter, and ToggleSwitch binds IsChecked with Checked as its event.
        /// </summary>
        private static void AddCustomConventions()
        {
            ConventionManager.AddElementConvention<Pivot>(ItemsControl.ItemsSourceProperty, "SelectedItem", "SelectionChanged").ApplyBinding =
                (viewModelType, path, property, element, convention) =>
                {
                    // The Pivot extras are applied only if the base ItemsControl convention bound
                    // something; otherwise false reports that no binding was applied.
                    if (ConventionManager.GetElementConvention(typeof(ItemsControl)).ApplyBinding(viewModelType, path, property, element, convention))
                    {
                        ConventionManager.ConfigureSelectedItem(element, Pivot.SelectedItemProperty, viewModelType, path);
                        ConventionManager.ApplyHeaderTemplate(element, Pivot.HeaderTemplateProperty, null, viewModelType);
                        return true;
                    }

                    return false;

                };

            ConventionManager.AddElementConvention<RadContextMenuItem>(ItemsControl.ItemsSourceProperty, "DataContext", "Tapped");

            ConventionManager.AddElementConvention<ToggleSwitch>(
                ToggleSwitch.IsCheckedProperty,
                "IsChecked",
                "Checked");
        }

        /// <summary>
        /// Only defers to the base; unhandled exceptions are reported through the RadDiagnostics
        /// set up in Configure.
        /// </summary>
        protected override void OnUnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            base.OnUnhandledException(sender, e);
        }
    }
}
