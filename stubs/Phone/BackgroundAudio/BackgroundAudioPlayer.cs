// Stand-in for the Windows Phone SDK's Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer. The
// app's Instance hands the user's actions to the agent named in the app's WMAppManifest.xml, one call
// at a time on the agent's own thread, each ended by NotifyComplete or Abort; the player the agent is
// given plays: it loads the track's source (a WAV) for its duration and moves the position in real
// time. State changes reach the agent and, on the UI dispatcher, the app's PlayStateChanged.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;

namespace Microsoft.Phone.BackgroundAudio
{
    public sealed partial class BackgroundAudioPlayer
    {
        /// <summary>Speed of fast forward and rewind.</summary>
        private const double SeekRate = 4;
        private static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(30);
        private static readonly object Gate = new object();
        private static readonly BackgroundAudioPlayer App = new BackgroundAudioPlayer(false);
        private static readonly BackgroundAudioPlayer Agent = new BackgroundAudioPlayer(true);
        private static readonly BlockingCollection<Action<AudioPlayerAgent>> Calls = new BlockingCollection<Action<AudioPlayerAgent>>();
        private static Thread _agentThread;
        private static int _busy;
        private static AudioTrack _track;
        private static PlayState _state = PlayState.Stopped;
        private static Exception _error;
        private static TimeSpan _base;
        private static DateTime _since;
        private static double _rate;
        private static int _generation;
        private static Timer _endTimer;
        private readonly bool _isAgent;

        private BackgroundAudioPlayer(bool isAgent)
        {
            _isAgent = isAgent;
            Volume = 1.0;
        }

        public static BackgroundAudioPlayer Instance
        {
            get { return App; }
        }

        public event EventHandler PlayStateChanged;

        public PlayState PlayerState
        {
            get { lock (Gate) return _state; }
        }

        public AudioTrack Track
        {
            get { lock (Gate) return _track; }
            set { SetTrack(value); }
        }

        /// <summary>Setting it from the app asks the agent to seek.</summary>
        public TimeSpan Position
        {
            get { lock (Gate) return Now(); }
            set
            {
                if (!_isAgent) Act(UserAction.Seek, value);
                else lock (Gate) Move(value, _rate);
            }
        }

        public Exception Error
        {
            get { lock (Gate) return _error; }
        }

        /// <summary>
        /// Only stored: the stub makes no sound, so Volume changes nothing that is heard and
        /// nothing else in the player reads it.
        /// </summary>
        public double Volume { get; set; }

        public bool CanPause
        {
            get { lock (Gate) return _rate != 0; }
        }

        public bool CanSeek
        {
            get { lock (Gate) return Loaded(); }
        }

        public void Play()
        {
            if (!_isAgent) { Act(UserAction.Play, null); return; }
            lock (Gate)
            {
                if (!Loaded() || _rate == 1) return;
                var fresh = _state == PlayState.TrackReady;
                Move(Now(), 1);
                if (fresh) Report(PlayState.BufferingStopped);
                Report(PlayState.Playing);
            }
        }

        public void Pause()
        {
            if (!_isAgent) { Act(UserAction.Pause, null); return; }
            lock (Gate)
            {
                if (_rate == 0) return;
                Move(Now(), 0);
                Report(PlayState.Paused);
            }
        }

        public void Stop()
        {
            if (!_isAgent) { Act(UserAction.Stop, null); return; }
            lock (Gate)
            {
                Move(TimeSpan.Zero, 0);
                if (_state != PlayState.Stopped) Report(PlayState.Stopped);
            }
        }

        public void FastForward()
        {
            if (!_isAgent) { Act(UserAction.FastForward, null); return; }
            lock (Gate)
            {
                if (!Loaded()) return;
                Move(Now(), SeekRate);
                Report(PlayState.FastForwarding);
            }
        }

        public void Rewind()
        {
            if (!_isAgent) { Act(UserAction.Rewind, null); return; }
            lock (Gate)
            {
                if (!Loaded()) return;
                Move(Now(), -SeekRate);
                Report(PlayState.Rewinding);
            }
        }

        public void SkipNext()
        {
            Act(UserAction.SkipNext, null);
        }

        public void SkipPrevious()
        {
            Act(UserAction.SkipPrevious, null);
        }

        /// <summary>
        /// Stand-in helper for the host and tests: waits until no agent call is queued or running and
        /// no track is loading.
        /// </summary>
        public static bool WaitIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (Volatile.Read(ref _busy) > 0)
            {
                if (DateTime.UtcNow >= end) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Stand-in helper: the app's process ends, and with it its handlers.</summary>
        internal static void AppClosed()
        {
            App.PlayStateChanged = null;
        }

        private static void Act(UserAction action, object param)
        {
            AudioTrack track;
            lock (Gate) track = _track;
            Call(agent => agent.OnUserAction(Agent, track, action, param));
        }

        /// <summary>Sets the track and loads it in the background: TrackReady, or the agent's OnError.</summary>
        private static void SetTrack(AudioTrack track)
        {
            lock (Gate)
            {
                _track = track;
                Move(TimeSpan.Zero, 0);
                if (track == null)
                {
                    if (_state != PlayState.Stopped) Report(PlayState.Stopped);
                    return;
                }
                _error = null;
                Report(PlayState.BufferingStarted);
                Interlocked.Increment(ref _busy);
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                TimeSpan duration = TimeSpan.Zero;
                Exception error = null;
                try
                {
                    duration = LoadDuration(track.Source);
                }
                catch (Exception e)
                {
                    error = e;
                }
                lock (Gate)
                {
                    if (_track == track)
                    {
                        if (error == null)
                        {
                            track.Duration = duration;
                            Report(PlayState.TrackReady);
                        }
                        else
                        {
                            _error = error;
                            _state = PlayState.Error;
                            RaiseToApp();
                            Call(agent => agent.OnError(Agent, track, error, false));
                        }
                    }
                }
                Interlocked.Decrement(ref _busy);
            });
        }

        /// <summary>Reads the WAV header of the source for the length of its data.</summary>
        private static TimeSpan LoadDuration(Uri source)
        {
            // Only a WAV source reached through WebRequest loads here; on the phone a track may
            // also be in another format such as MP3, or a relative path in isolated storage.
            using (var response = WebRequest.Create(source).GetResponse())
            using (var reader = new BinaryReader(response.GetResponseStream()))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(12)).Substring(8) != "WAVE")
                    throw new InvalidDataException("The track's source is not a WAV file.");
                var bytesPerSecond = 0;
                while (true)
                {
                    var id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    var size = reader.ReadUInt32();
                    if (id == "data")
                        return TimeSpan.FromSeconds((double)size / bytesPerSecond);
                    var chunk = reader.ReadBytes((int)(size + (size & 1)));
                    if (id == "fmt ") bytesPerSecond = BitConverter.ToInt32(chunk, 8);
                }
            }
        }

        private static bool Loaded()
        {
            return _track != null && _track.Duration > TimeSpan.Zero;
        }

        private static TimeSpan Now()
        {
            return Clamp(_base + TimeSpan.FromTicks((long)((DateTime.UtcNow - _since).Ticks * _rate)));
        }

        private static TimeSpan Clamp(TimeSpan position)
        {
            var duration = _track == null ? TimeSpan.Zero : _track.Duration;
            return position < TimeSpan.Zero ? TimeSpan.Zero : position > duration ? duration : position;
        }

        /// <summary>Rebases the clock at the position and rate, and sets the timer for the track's end.</summary>
        private static void Move(TimeSpan position, double rate)
        {
            _base = Clamp(position);
            _since = DateTime.UtcNow;
            _rate = rate;
            var generation = ++_generation;
            if (_endTimer != null) _endTimer.Dispose();
            _endTimer = null;
            if (rate <= 0 || !Loaded()) return;
            var due = TimeSpan.FromTicks((long)((_track.Duration - _base).Ticks / rate));
            _endTimer = new Timer(_ =>
            {
                lock (Gate)
                {
                    if (generation != _generation) return;
                    Move(_track.Duration, 0);
                    Report(PlayState.TrackEnded);
                }
            }, null, due, Timeout.InfiniteTimeSpan);
        }

        private static void Report(PlayState state)
        {
            _state = state;
            var track = _track;
            Call(agent => agent.OnPlayStateChanged(Agent, track, state));
            RaiseToApp();
        }

        private static void RaiseToApp()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                var handler = App.PlayStateChanged;
                if (handler != null) handler(App, EventArgs.Empty);
            });
        }

        private static void Call(Action<AudioPlayerAgent> call)
        {
            lock (Gate)
            {
                if (_agentThread == null)
                {
                    _agentThread = new Thread(RunAgent) { IsBackground = true, Name = "Agent" };
                    _agentThread.Start();
                }
            }
            Interlocked.Increment(ref _busy);
            Calls.Add(call);
        }

        /// <summary>A new agent for each call, as the phone may; the next call waits for this one to end.</summary>
        private static void RunAgent()
        {
            Type agentType = null;
            foreach (var call in Calls.GetConsumingEnumerable())
            {
                var context = new AgentContext();
                context.Run(() =>
                {
                    agentType = agentType ?? FindAgentType();
                    context.Agent = (AudioPlayerAgent)Activator.CreateInstance(agentType);
                    call(context.Agent);
                });
                if (context.Agent != null && !context.Agent.Done.WaitOne(CallTimeout))
                    context.Run(context.Agent.OnCancel);
                Interlocked.Decrement(ref _busy);
            }
        }

        /// <summary>The BackgroundServiceAgent of the app's WMAppManifest.xml.</summary>
        private static Type FindAgentType()
        {
            XElement agent;
            using (var manifest = Application.GetResourceStream(new Uri("WMAppManifest.xml", UriKind.Relative)).Stream)
                agent = XDocument.Load(manifest).Descendants().First(e => e.Name.LocalName == "BackgroundServiceAgent");
            return Assembly.Load((string)agent.Attribute("Source")).GetType((string)agent.Attribute("Type"), true);
        }

        private static void Unhandled(Exception e, Type agentType)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(e, false);
            if (Application.Current != null && agentType != null) Application.Current.RaiseUnhandledException(args, agentType.Assembly);
            if (!args.Handled) Dispatcher.Fault(e);
        }

        /// <summary>
        /// The agent's await continuations run on the thread pool under this context; an exception
        /// that escapes the agent goes to the application's UnhandledException and ends the call.
        /// </summary>
        private sealed class AgentContext : SynchronizationContext
        {
            internal AudioPlayerAgent Agent;

            public override void Post(SendOrPostCallback d, object state)
            {
                ThreadPool.QueueUserWorkItem(_ => Run(() => d(state)));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Run(() => d(state));
            }

            internal void Run(Action action)
            {
                var old = Current;
                SetSynchronizationContext(this);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Unhandled(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e, Agent == null ? null : Agent.GetType());
                    if (Agent != null) Agent.Done.Set();
                }
                finally
                {
                    SetSynchronizationContext(old);
                }
            }
        }
    }
}
