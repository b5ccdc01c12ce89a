/*
 * Drives the now-playing page. It forwards button taps to the background audio player, mirrors the
 * player's state, position and current track into bindable properties, and keeps the shuffle and
 * repeat settings in shared data. OnActivate starts a half-second position timer and subscribes to
 * PlayStateChanged; OnDeactivate undoes both, so the page only polls while it is visible.
 * InstancePlayStateChanged reloads the current track from the database, using the id stored in the
 * audio track's tag. It then sets the button images and, when the artist changes, fetches artist
 * art asynchronously. IsRunning marks work in progress: commands raise it, and state changes or
 * timer ticks clear it.
 */
namespace Fensalix.App.ViewModels
{
    using Caliburn.Micro;
    using Fensalix.App.Services;
    using Fensalix.App.Framework;
    using Fensalix.App.Models;
    using Fensalix.Core;
    using Fensalix.Core.Services;
    using Fensalix.Core.Model;
    using Microsoft.Phone.BackgroundAudio;
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;

    public class PlaySongPageViewModel : ExtendedScreen
    {
        private DispatcherTimer _positionTimer;
        private ImageSource _playPauseButton;
        private Uri _shuffleButton;
        private Uri _repeatButton;
        private TrackDisplay _nowPlaying;
        private string _position;
        private string _duration;
        private float _progress;
        private string _state;
        private int? _artistId;
        private string _storyboard;
        private bool _isRunning;

        public PlaySongPageViewModel()
        {
            // Sample data for the designer only. 200000 ms is 200 seconds, which formats as
            // "03:20".
            if (Execute.InDesignMode)
            {
                this.AdMargin = new Thickness(0, 38, 0, 0);
                this.NowPlaying = DesignData.SongDesignData();
                this.Position = new TimeSpan(0, 0, 0, 0, 200000).ToString(@"mm\:ss");
                this.Duration = new TimeSpan(0, 0, 0, 0, 200000).ToString(@"mm\:ss");
                this.State = Microsoft.Phone.BackgroundAudio.PlayState.Playing.ToString();
            }
        }

        public PlaySongPageViewModel(IPhoneService phoneService, INavigationService navigationService, IProgressService progressService, IBusyWatcher busyWatcher, ISharedData sharedData, IAuthService authService, ISyncService syncService, IMusicManager musicManager)
            : base(phoneService, navigationService, progressService, busyWatcher, sharedData, authService, syncService, musicManager)
        {
            // Trial mode uses a top margin of 32; otherwise the margin is 62.
            this.AdMargin = this.SharedData.IsTrial ? new Thickness(0, 32, 0, 0) : new Thickness(0, 62, 0, 0);
        }

        public PlaylistType PlaylistType { get; set; }

        public string Location { get; set; }

        public Thickness AdMargin { get; set; }

        public DispatcherTimer PositionTimer
        {
            // Created lazily on first access. OnInitialize reaches it through this getter to
            // attach Tick and set the interval.
            get { return this._positionTimer ?? (this._positionTimer = new DispatcherTimer()); }
            set { this._positionTimer = value; }
        }

        public ImageSource PlayPauseButton
        {
            get
            {
                return this._playPauseButton;
            }

            set
            {
                this._playPauseButton = value;
                this.NotifyOfPropertyChange(() => this.PlayPauseButton);
            }
        }

        public Uri ShuffleButton
        {
            get
            {
                return this._shuffleButton;
            }

            set
            {
                this._shuffleButton = value;
                this.NotifyOfPropertyChange(() => this.ShuffleButton);
            }
        }

        public Uri RepeatButton
        {
            get
            {
                return this._repeatButton;
            }

            set
            {
                this._repeatButton = value;
                this.NotifyOfPropertyChange(() => this.RepeatButton);
            }
        }

        public TrackDisplay NowPlaying
        {
            get
            {
                return this._nowPlaying;
            }

            set
            {
                this._nowPlaying = value;
                this.NotifyOfPropertyChange(() => this.NowPlaying);
            }
        }

        /// <summary>
        /// Gets or sets the position that the track has played
        /// </summary>
        public string Position
        {
            get
            {
                return this._position;
            }
            
            set
            {
                this._position = value;
                this.NotifyOfPropertyChange(() => this.Position);
            }
        }

        /// <summary>
        /// Gets or sets the duration of the track as a string
        /// </summary>
        public string Duration 
        {
            get
            {
                return this._duration;
            }
            
            set
            {
                this._duration = value;
                this.NotifyOfPropertyChange(() => this.Duration);
            }
        }

        /// <summary>
        /// Gets or sets the progress of the current track playing in terms of %
        /// </summary>
        public float Progress
        {
            get
            {
                return this._progress;
            }

            set
            {
                this._progress = value;
                this.NotifyOfPropertyChange(() => this.Progress);
            }
        }

        /// <summary>
        /// Gets or sets the number of seconds in the duration - need to get MS but slider doesn't support decimals!
        /// </summary>
        public float DurationTotalSeconds { get; set; }
        
        /// <summary>
        /// Gets or sets the player state
        /// </summary>
        public string State 
        { 
            get
            {
                return this._state;
            }

            set
            {
                this._state = value;
                this.NotifyOfPropertyChange(() => this.State);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the player controls can be enabled
        /// </summary>
        public bool CanPlay
        {
            // Not backed by a field, so InstancePlayStateChanged raises its change notification by
            // hand whenever the player state may have moved.
            get { return this.PlayerState == PlayState.Paused || this.PlayerState == PlayState.Stopped; }
        }

        /// <summary>
        /// Gets or sets ArtistId
        /// </summary>
        public int? ArtistId
        {
            get
            {
                return this._artistId;
            }

            set
            {
                this._artistId = value;
                this.NotifyOfPropertyChange(() => this.ArtistId);
            }
        }

        /// <summary>
        /// Gets or sets the storyboard
        /// </summary>
        public string Storyboard
        {
            get
            {
                return this._storyboard;
            }

            set
            {
                this._storyboard = value;
                this.NotifyOfPropertyChange(() => this.Storyboard);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Hold
        /// </summary> 
        public bool Hold { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsRunning
        /// It's running means preparing the mediafile is in progress
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return this._isRunning;
            }

            set
            {
                this._isRunning = value;
                this.NotifyOfPropertyChange(() => this.IsRunning);
            }
        }

        public void SkipPreviousMouseLeftButtonUp()
        {
            // Hold is true only after a press-and-hold. Without this check, the button-up that
            // follows an ordinary tap would also call Play.
            if (!this.Hold)
            {
                return;
            }

            // Tell background to finish the task that it was doing
            this.Player.Play();
            this.Hold = false;
        }

        public void SkipPreviousHold()
        {
            // Set even when the player cannot seek, so the button-up that follows still resumes
            // normal playback with Play.
            this.Hold = true;

            if (this.Player.CanSeek)
            {
                this.Player.Rewind();
            }
        }

        public void SkipPrevious()
        {
            this.Player.SkipPrevious();
        }

        public void Stop()
        {
            this.Player.Stop();
        }

        public void PlayPause()
        {
            // Stays true until InstancePlayStateChanged reaches Playing or a timer tick clears it.
            // In any other state nothing is called, and the next tick resets the flag.
            this.IsRunning = true;
            switch (this.PlayerState)
            {
                case PlayState.Playing:
                    // If pausing is not allowed, the tap does nothing apart from the short busy
                    // flag.
                    if (this.Player.CanPause)
                    {
                        this.Player.Pause();
                    }

                    break;
                case PlayState.Paused:
                    this.Player.Play();
                    break;
                // A stopped player starts again from the playlist's current track.
                case PlayState.Stopped:
                    this.Player.Play();
                    break;
            }
        }

        public void SkipNext()
        {
            this.IsRunning = true;
            this.Player.SkipNext();
        }

        public void SkipNextHold()
        {
            this.Hold = true;

            if (this.Player.CanSeek)
            {
                this.Player.FastForward();
            }
        }

        public void SkipNextMouseLeftButtonUp()
        {
            if (!this.Hold)
            {
                return;
            }

            // Tell background to finish the task that it was doing
            this.Player.Play();
            this.Hold = false;
        }

        public void Shuffle()
        {
            // The flag is flipped before the playlist is rebuilt, so InitPlaylist receives the new
            // value together with the current track id. NowPlaying is never null here because
            // OnInitialize sets a placeholder.
            this.SharedData.IsShuffling = !this.SharedData.IsShuffling;
            this.SetShuffleButton();
            this.MusicManager.InitPlaylist(this.PlaylistType, null, 0, this.SharedData.IsShuffling, this.NowPlaying.Id);
        }

        public void Repeat()
        {
            // Cycles through the values below 3. For example, a flag of 2 is incremented to 3 and
            // wraps back to NoRepeat.
            if (++this.SharedData.RepeatFlag >= 3)
            {
                this.SharedData.RepeatFlag = RepeatType.NoRepeat;
            }

            this.SetRepeatButton();

            // For persistence we need to save settings for repeat
            var appSettings = Helper.GetAppSettings();
            // InstancePlayStateChanged reloads RepeatFlag from app settings on every state change,
            // so without this save the toggle would be reverted.
            appSettings.RepeatFlag = this.SharedData.RepeatFlag;
            Helper.SaveAppSettings(appSettings);
        }

        public void NavigateArtist()
        {
            this.NavigationService.UriFor<ArtistDetailPageViewModel>()
                .WithParam(p => p.SelectedArtistId, this.NowPlaying.ArtistId)
                .Navigate();
        }

        public void NavigateAlbum()
        {
            this.NavigationService.UriFor<AlbumDetailPageViewModel>()
                .WithParam(p => p.SelectedAlbumId, this.NowPlaying.AlbumId)
                .Navigate();
        }

        public void Home()
        {
            this.NavigationService.UriFor<MainPageViewModel>()
                .Navigate();
        }

        /// <summary>
        /// Runs on every player state change, and once by hand from OnActivate. It rebuilds the
        /// track display, repeat button, play/pause image and artist art from the player's current
        /// state.
        /// </summary>
        private void InstancePlayStateChanged(object sender, EventArgs e)
        {
            if (this.AudioTrack != null)
            {
                // The audio track's tag carries serialised data whose Id locates the matching
                // Track in the local database.
                var trackBackgroundData = Helper.DeserializeBackgroundData(this.AudioTrack.Tag);
                using (var context = DbFactory.Get(true))
                {
                    this.NowPlaying = Mapper.Track2TrackDisplay(context.FindTrack(trackBackgroundData.Id));
                }

                // "mm" is only the minutes part of the TimeSpan, so a track of 1:05:00 shows as
                // "05:00".
                this.Duration = this.AudioTrack.Duration.ToString(@"mm\:ss");
            }
            
            var appSettings = Helper.GetAppSettings();
            // Shared data is refreshed from the saved settings so that the repeat state survives
            // leaving the app.
            this.SharedData.RepeatFlag = appSettings.RepeatFlag;
            
            // Display the repeatflag in case we exit to home and navigate back
            this.SetRepeatButton();
            this.NotifyOfPropertyChange(() => this.CanPlay);

            switch (this.PlayerState)
            {
                case PlayState.Playing:
                    this.IsRunning = false;

                    this.SetPlayPauseButton();
                    // Optimisation: same artist so don't get the artist art again
                    if (this.ArtistId == this.NowPlaying.ArtistId)
                    {
                        return;
                    }

                    this.SetArtistArt(this.NowPlaying.ArtistId);
                    break;
                case PlayState.Stopped:
                    // Clearing ArtistId forces the artist art to be fetched again when playback
                    // next starts.
                    this.ArtistId = null;

                    this.SetPlayPauseButton();
                    break;
                case PlayState.Paused:
                    this.SetPlayPauseButton();
                    break;
            }
        }

        private void PositionTimerTick(object sender, EventArgs e)
        {
            // Get/clear the error
            var error = BackgroundErrorNotifier.GetError();
            // The busy indicator is cleared so that a failed track does not leave the page
            // spinning.
            if (error != null)
            {
                MessageBox.Show(error, "Audio error", MessageBoxButton.OK);
                this.IsRunning = false;
            }

            // The state label is refreshed on every tick, even when no track is loaded.
            this.SetState(this.PlayerState);

            if (this.AudioTrack == null)
            {
                return;
            }

            double seconds = this.Player.Position.TotalSeconds;

            // Work out the percentage; a track still buffering has no duration yet.
            this.Progress = this.AudioTrack.Duration.TotalSeconds > 0 ? (int)((seconds / this.AudioTrack.Duration.TotalSeconds) * 100D) : 0;

            // Update visual UI
            this.Position = this.Player.Position.ToString(@"mm\:ss");

            // Updating icon
            var trackBackgroundData = Helper.DeserializeBackgroundData(this.AudioTrack.Tag);
            // Busy shows only while the player reports Playing but the background data for the
            // track still says "Buffering".
            if (this.PlayerState == PlayState.Playing && trackBackgroundData.State == "Buffering")
            {
                this.IsRunning = true;
            }
            else
            {
                this.IsRunning = false;
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Setup timer to monitor position, this doesn't require the application to be active
            // as we get the information direct from the bakground audio
            this.PositionTimer.Tick += this.PositionTimerTick;
            // Ticks twice a second, so the position text and progress lag by at most half a
            // second.
            this.PositionTimer.Interval = TimeSpan.FromSeconds(0.5);

            // Placeholder so that Shuffle and the artist comparison in InstancePlayStateChanged
            // have a non-null NowPlaying before any track has been loaded.
            this.NowPlaying = new TrackDisplay { AlbumId = 0 };
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // Busy until the first tick or state change shows what the player is doing.
            this.IsRunning = true;
            this.PositionTimer.Start();

            // Load the background agent
            this.Player.PlayStateChanged += this.InstancePlayStateChanged;
            this.SetPlayPauseButton();
            this.SetShuffleButton();
            this.SetRepeatButton();

            // One-shot flag: it is cleared here, and the manual refresh below is skipped for this
            // activation only.
            if (this.SharedData.IsMainBackKeyPress)
            {
                this.SharedData.IsMainBackKeyPress = false;
                return;
            }

            // PlayStateChanged fires only on later changes. Without this call, the page would show
            // the placeholder track until the player next changed state.
            this.InstancePlayStateChanged(this, null); // Run once manually
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);

            // To save power stop the timer when page is inactive
            this.PositionTimer.Stop();
            // Matches the subscription in OnActivate, so repeated activations never attach the
            // handler more than once.
            this.Player.PlayStateChanged -= this.InstancePlayStateChanged;
            this.IsRunning = false;
        }

        /// <summary>
        /// Runs the fetch through TaskEx.RunEx, and the callback moves back to the UI thread before
        /// it touches bound properties. Only exceptions that surface through the awaited task reach
        /// the catch, which nulls ArtistId so the next Playing state tries again.
        /// </summary>
        private async void SetArtistArt(int artistId)
        {
            try 
			{
                await TaskEx.RunEx(() => this.SyncService.GetArtistArtAsync(artistId, fetchedArtistId => Execute.OnUIThread(() =>
                {
                    // Each assignment raises its own notification, so the view sees the fade-out,
                    // then the new artist id, then the fade-in, in that order.
                    this.Storyboard = "FadeOutAnimation";
                    this.ArtistId = fetchedArtistId;
                    this.Storyboard = "FadeInAnimation";
                })));
            }
            catch (Exception)
            {
                this.ArtistId = null;				
			}
        }

        private void SetPlayPauseButton()
        {
            var play_rest = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Assets/Images/play.rest.png", UriKind.RelativeOrAbsolute));
            var pause_rest = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Assets/Images/pause.rest.png", UriKind.RelativeOrAbsolute));
            // The pause image shows while playing, so the button offers the action that comes
            // next; the play image shows otherwise.
            this.PlayPauseButton = this.PlayerState == PlayState.Playing ? pause_rest : play_rest;
        }

        private void SetShuffleButton()
        {
            // Toggle shuffle button - the resources appear not to support toggling between different images
            if (this.SharedData.IsShuffling)
            {
                // The resource is Visible under the dark theme, which picks the dark image. When
                // shuffle is off, the image is grey whatever the theme.
                var darkThemeVisibility = (Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"];
                this.ShuffleButton = darkThemeVisibility == Visibility.Visible ? new Uri("/Assets/Images/shuffle_dark.png", UriKind.Relative) : new Uri("/Assets/Images/shuffle_light.png", UriKind.Relative);
            }
            else
            {
                this.ShuffleButton = new Uri("/Assets/Images/shuffle_grey.png", UriKind.Relative);
            }
        }

        private void SetRepeatButton()
        {
            // Toggle repeat button - the resources appear not to support toggling between different images
            var darkThemeVisibility = (Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"];

            // Any value not matched below leaves the current image unchanged.
            switch (this.SharedData.RepeatFlag)
            {
                case RepeatType.NoRepeat:
                    this.RepeatButton = new Uri("/Assets/Images/repeat_grey.png", UriKind.Relative);
                    break;
                case 1:
                    this.RepeatButton = darkThemeVisibility == Visibility.Visible ? new Uri("/Assets/Images/repeat_dark.png", UriKind.Relative) : new Uri("/Assets/Images/repeat_light.png", UriKind.Relative);
                    break;
                case RepeatType.RepeatingOneSong:
                    this.RepeatButton = darkThemeVisibility == Visibility.Visible ? new Uri("/Assets/Images/repeat1_dark.png", UriKind.Relative) : new Uri("/Assets/Images/repeat1_light.png", UriKind.Relative);
                    break;
            } 
        }

        private void SetState(PlayState state)
        {
            switch (state)
            {
                // Only FastForwarding gets a spaced label. Every other state shows its enum name,
                // such as "Paused".
                case PlayState.FastForwarding:
                    this.State = "Fast Forwarding";
                    break;
                default:
                    this.State = state.ToString();
                    break;
            }
        }
    }
}
