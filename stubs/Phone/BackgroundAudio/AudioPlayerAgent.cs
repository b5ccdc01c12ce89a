// Stand-in for the Windows Phone SDK's Microsoft.Phone.BackgroundAudio.AudioPlayerAgent (with the
// NotifyComplete/Abort/OnCancel of its BackgroundAgent base). The player calls it one call at a time.
using System;
using System.Threading;

namespace Microsoft.Phone.BackgroundAudio
{
    public class AudioPlayerAgent
    {
        /// <summary>Set when the call in progress ends (NotifyComplete, Abort, or an unhandled exception).</summary>
        internal readonly ManualResetEvent Done = new ManualResetEvent(false);

        protected internal virtual void OnUserAction(BackgroundAudioPlayer player, AudioTrack track, UserAction action, object param)
        {
            NotifyComplete();
        }

        protected internal virtual void OnPlayStateChanged(BackgroundAudioPlayer player, AudioTrack track, PlayState playState)
        {
            NotifyComplete();
        }

        protected internal virtual void OnError(BackgroundAudioPlayer player, AudioTrack track, Exception error, bool isFatal)
        {
            NotifyComplete();
        }

        protected internal virtual void OnCancel()
        {
        }

        protected void NotifyComplete()
        {
            Done.Set();
        }

        protected void Abort()
        {
            Done.Set();
        }
    }
}
