// Stand-in for the Windows Phone SDK's Microsoft.Phone.BackgroundAudio.AudioTrack.
using System;

namespace Microsoft.Phone.BackgroundAudio
{
    public class AudioTrack
    {
        private string _tag;
        private bool _editing;

        public AudioTrack(Uri source, string title, string artist, string album, Uri albumArt, string tag,
                          EnabledPlayerControls enabledControls)
        {
            Source = source;
            Title = title;
            Artist = artist;
            Album = album;
            AlbumArt = albumArt;
            _tag = tag;
            PlayerControls = enabledControls;
        }

        /// <summary>
        /// Read-only here; on the phone Source, Title, Artist, Album, AlbumArt and PlayerControls
        /// can also be set between BeginEdit and EndEdit.
        /// </summary>
        public Uri Source { get; private set; }
        public string Title { get; private set; }
        public string Artist { get; private set; }
        public string Album { get; private set; }
        public Uri AlbumArt { get; private set; }
        public EnabledPlayerControls PlayerControls { get; private set; }

        /// <summary>Known once the player has loaded the source.</summary>
        public TimeSpan Duration { get; internal set; }

        /// <summary>As on the phone, changed only between BeginEdit and EndEdit.</summary>
        public string Tag
        {
            get { return _tag; }
            set
            {
                if (!_editing) throw new InvalidOperationException("AudioTrack is not in edit mode; call BeginEdit first.");
                _tag = value;
            }
        }

        public void BeginEdit()
        {
            _editing = true;
        }

        public void EndEdit()
        {
            _editing = false;
        }
    }
}
