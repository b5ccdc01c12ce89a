/*
 * Runs as the background audio agent, handling user transport actions and player state changes.
 * For each new track it asks MusicManagerAgent for the first, next or previous playlist item,
 * resolves a stream URL through GoogleService, and builds an AudioTrack tagged with serialized
 * BackgroundData holding the track id and a "Buffering" state. That state becomes "Playing" when
 * buffering stops. Static state is shared by every instance: the two services, Sjsaid and the
 * saved pause Position. OnUserAction, OnPlayStateChanged and a nonfatal OnError end with
 * NotifyComplete, while a fatal error calls Abort.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Phone.BackgroundAudio;
using Fensalix.Core;
using Fensalix.Core.Model;
using Fensalix.Core.Services;
using Fensalix.Google;
using Fensalix.Google.Dtos;

namespace Fensalix.Agent
{
    public class AudioPlayer : AudioPlayerAgent
    {
        /// <summary>
        /// Folder joined with an album id in GetAlbumArtUri to locate album art files.
        /// </summary>
        const string MediaBasePath = "/Shared/Media/";

        /// <summary>
        /// Marks that the constructor's one-time static setup has already run.
        /// </summary>
        static volatile bool _classInitialized;

        public AudioPlayer()
        {
            // Only the first constructed instance creates the services and subscribes the handler,
            // and later instances reuse these static objects.
            if (!_classInitialized)
            {
                _classInitialized = true;
                // The subscription is queued on the dispatcher, so it is attached after the
                // constructor returns, on the UI thread.
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    Application.Current.UnhandledException += AudioPlayerUnhandledException;
                });
                MusicManagerAgent = new MusicManagerAgent();
                GoogleService = new GoogleService();
            }
        }

        /// <summary>
        /// Static so agent instances and the static track helpers all use the same service objects,
        /// and the setter allows replacing them.
        /// </summary>
        public static IMusicManagerAgent MusicManagerAgent { get; set; }
        public static IGoogleService GoogleService { get; set; }
        /// <summary>
        /// Passed unchanged into every GetTrackUrlAsync call.
        /// </summary>
        public static Guid Sjsaid { get; set; }
        /// <summary>
        /// Position saved on pause and restored when Play arrives while the player is Paused.
        /// </summary>
        public static TimeSpan Position { get; set; }

        /// <summary>
        /// async void: every path must reach NotifyComplete, so an exception from an awaited track
        /// lookup is recorded for the app here rather than escaping.
        /// </summary>
        protected override async void OnUserAction(
            BackgroundAudioPlayer player,
            AudioTrack track,
            UserAction action,
            object param)
        {
            try
            {
                switch (action)
                {
                    case UserAction.Stop:
                        player.Stop();
                        break;

                    case UserAction.Pause:
                        // Saving only from Playing means a pause request in any other state leaves
                        // the previously saved Position untouched.
                        if (player.PlayerState == PlayState.Playing)
                        {
                            player.Pause();
                            // For example, pausing at 1:23 stores 1:23, and the next Play from
                            // Paused seeks there before playing.
                            Position = player.Position;
                        }
                        break;

                    case UserAction.SkipNext:
                        // skipNext marks this as a user skip, distinct from the trackEnded path in
                        // OnPlayStateChanged. Assigning Track starts loading, and the TrackReady
                        // state then starts playback.
                        var nextTrack = await GetNextTrackAsync(skipNext: true);
                        player.Track = nextTrack;
                        break;

                    case UserAction.SkipPrevious:
                        var previousTrack = await GetPreviousTrackAsync();
                        player.Track = previousTrack;
                        break;

                    case UserAction.FastForward:
                        player.FastForward();
                        break;

                    case UserAction.Seek:
                        // The param is cast to TimeSpan, so any other type throws
                        // InvalidCastException, which the catch below records.
                        player.Position = (TimeSpan)param;
                        break;

                    case UserAction.Rewind:
                        player.Rewind();
                        break;

                    case UserAction.Play:
                        if (player.PlayerState == PlayState.Paused)
                        {
                            player.Position = Position;
                            player.Play();
                        }
                        else if (player.PlayerState == PlayState.FastForwarding || player.PlayerState == PlayState.Rewinding)
                        {
                            // Releasing a held skip button plays on from where the seek got to.
                            player.Play();
                        }
                        else if (player.PlayerState != PlayState.Playing)
                        {
                            // Only reached when the player is not paused, seeking or playing, so a fresh
                            // start resets volume and loads the first playlist track.
                            player.Volume = 1.0;
                            var firstTrack = await GetFirstTrackAsync();
                            player.Track = firstTrack;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // A failed track lookup (no network, no stream address) reaches the app as an error,
                // and the call still ends below.
                BackgroundErrorNotifier.AddError(e);
            }
            // Reached after every case and after a caught exception, so the agent reports
            // completion whatever happened above.
            NotifyComplete();
        }

        protected override async void OnPlayStateChanged(
            BackgroundAudioPlayer player,
            AudioTrack track,
            PlayState playState)
        {
            try
            {
                switch (playState)
                {
                    case PlayState.TrackEnded:
                        // trackEnded tells MusicManagerAgent the track finished on its own. A null
                        // result means no track follows, so playback stops.
                        var nextTrack = await GetNextTrackAsync(trackEnded: true);
                        if (nextTrack != null)
                        {
                            player.Track = nextTrack;
                        }
                        else
                        {
                            player.Stop();
                        }
                        break;

                    case PlayState.TrackReady:
                        // Fires once an assigned track has loaded, so every path that sets
                        // player.Track ends in automatic playback.
                        player.Play();
                        break;

                    case PlayState.BufferingStopped:

                        // Reads the tag written by the track helpers, changes only its State, and
                        // writes it back. Tag changes are wrapped in BeginEdit and EndEdit.
                        var data = Helper.DeserializeBackgroundData(track.Tag);
                    
                        data.State = "Playing";

                        track.BeginEdit();
                        track.Tag = Helper.SerializeBackgroundData(data);
                        track.EndEdit();

                        break;

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // A failed track lookup (no network, no stream address) reaches the app as an error,
                // and the call still ends below.
                BackgroundErrorNotifier.AddError(e);
            }
            NotifyComplete();
        }

        /// <summary>
        /// Resolves the manager's first playlist item into a playable track and tags it with its id
        /// and "Buffering".
        /// </summary>
        private static async Task<AudioTrack> GetFirstTrackAsync()
        {
            var playlistItem = MusicManagerAgent.GetFirstTrack();
            var audioTrack = await GetAudioTrackAsync(playlistItem.AuthToken, playlistItem.Sid, playlistItem.TrackDto);
            var trackDto = playlistItem.TrackDto;
            var backgroundData = new BackgroundData
                                     {
                                         Id = trackDto.Id,
                                         State = "Buffering"
                                     };
            var data = Helper.SerializeBackgroundData(backgroundData);

            audioTrack.BeginEdit();
            audioTrack.Tag = data;
            audioTrack.EndEdit();
            
            return audioTrack;
        }

        /// <summary>
        /// Unlike the first and previous helpers, returns null when the manager's item has no
        /// TrackDto, which OnPlayStateChanged treats as the end of the playlist.
        /// </summary>
        private static async Task<AudioTrack> GetNextTrackAsync(
            bool trackEnded = false,
            bool skipNext = false)
        {
            var playlistItem = MusicManagerAgent.GetNextTrack(trackEnded, skipNext);
            if (playlistItem.TrackDto != null)
            {
                var audioTrack = await GetAudioTrackAsync(playlistItem.AuthToken, playlistItem.Sid, playlistItem.TrackDto);
                var trackDto = playlistItem.TrackDto;
                var backgroundData = new BackgroundData
                {
                    Id = trackDto.Id,
                    State = "Buffering"
                };
                var data = Helper.SerializeBackgroundData(backgroundData);

                audioTrack.BeginEdit();
                audioTrack.Tag = data;
                audioTrack.EndEdit();

                return audioTrack;
            }
            return null;
        }

        /// <summary>
        /// Same steps as GetFirstTrackAsync, using the manager's previous playlist item.
        /// </summary>
        private static async Task<AudioTrack> GetPreviousTrackAsync()
        {
            var playlistItem = MusicManagerAgent.GetPreviousTrack();
            var audioTrack = await GetAudioTrackAsync(playlistItem.AuthToken, playlistItem.Sid, playlistItem.TrackDto);
            var trackDto = playlistItem.TrackDto;
            var backgroundData = new BackgroundData
            {
                Id = trackDto.Id,
                State = "Buffering"
            };
            var data = Helper.SerializeBackgroundData(backgroundData);

            audioTrack.BeginEdit();
            audioTrack.Tag = data;
            audioTrack.EndEdit();

            return audioTrack;
        }

        private static async Task<AudioTrack> GetAudioTrackAsync(
            string authToken,
            string sid,
            TrackDto trackDto)
        {
            // For example, album id 42 gives "/Shared/Media/42.jpg".
            var albumArtUri = GetAlbumArtUri(MediaBasePath, trackDto.AlbumId);
            // Uses the item's auth token and sid plus the shared Sjsaid. An exception here
            // propagates through the helper to the callback's catch block.
            var trackUrl =
                await GoogleService.GetTrackUrlAsync(authToken, sid, trackDto.Id, Sjsaid);
            // The empty string is the tag, which every caller overwrites with serialized
            // BackgroundData. All player controls are enabled for the track.
            return new AudioTrack(
                new Uri(trackUrl.Url),
                trackDto.TrackName,
                trackDto.ArtistName,
                trackDto.AlbumTitle,
                albumArtUri,
                "",
                EnabledPlayerControls.All);
        }

        private static Uri GetAlbumArtUri(string basePath, int albumId)
        {
            var albumIdString = albumId.ToString();
            // An id string such as "42" has no extension, so ChangeExtension simply appends one
            // and gives "42.jpg".
            var albumArtFileName = Path.ChangeExtension(albumIdString, "jpg");
            var albumArtFilePath = Path.Combine(basePath, albumArtFileName);
            
            // RelativeOrAbsolute lets the rooted path "/Shared/Media/42.jpg" become a Uri without
            // needing a scheme.
            return new Uri(albumArtFilePath, UriKind.RelativeOrAbsolute);
        }

        protected override void OnError(
            BackgroundAudioPlayer player,
            AudioTrack track,
            Exception error,
            bool isFatal)
        {
            // Both branches record the error. A fatal error ends the agent with Abort instead of
            // NotifyComplete, while a nonfatal one clears the track and completes normally.
            if (isFatal)
            {
                BackgroundErrorNotifier.AddError(error);

                Abort();
            }
            else
            {
                BackgroundErrorNotifier.AddError(error);

                // Dropping the failed track leaves the player with no current track.
                player.Track = null;

                NotifyComplete();
            }
        }

        static void AudioPlayerUnhandledException(
            object sender,
            ApplicationUnhandledExceptionEventArgs e)
        {

            // Any failure while recording the error is swallowed so the handler itself does not
            // throw.
            try
            {
                BackgroundErrorNotifier.AddError(e.ExceptionObject);
            }
            catch (Exception)
            {}

            // Stops in the debugger only when one is attached, so release runs carry on past this
            // point.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Cancellation needs no cleanup here, so the override is empty.
        /// </summary>
        protected override void OnCancel()
        {}
    }
}
