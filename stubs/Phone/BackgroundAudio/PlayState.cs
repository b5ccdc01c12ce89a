// Stand-in for the Windows Phone SDK's Microsoft.Phone.BackgroundAudio enums: PlayState, UserAction
// and EnabledPlayerControls.
using System;

namespace Microsoft.Phone.BackgroundAudio
{
    public enum PlayState
    {
        Unknown,
        Stopped,
        Paused,
        Playing,
        BufferingStarted,
        BufferingStopped,
        TrackReady,
        TrackEnded,
        Rewinding,
        FastForwarding,
        Error
    }

    public enum UserAction
    {
        Stop,
        Pause,
        Play,
        SkipNext,
        SkipPrevious,
        FastForward,
        Rewind,
        Seek
    }

    [Flags]
    public enum EnabledPlayerControls
    {
        None = 0,
        /// <summary>
        /// Only None and All exist here; the phone's enum also has a flag for each player control.
        /// </summary>
        All = 31
    }
}
