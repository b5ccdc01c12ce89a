using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fensalix.Core;
using Fensalix.Core.Model;
using Fensalix.Core.Services;
using Xunit;

namespace Fensalix.Tests
{
    /// <summary>
    /// Jobs 12 and 16: the queue rules of MusicManager and MusicManagerAgent on DataTests' library,
    /// where artist 1's songs by name are A, C, D (store order C, A, D).
    /// </summary>
    [Collection("Data")]
    public class QueueTests
    {
        /// <summary>One per process, as in the agent: its compiled queries keep the first context's mapping.</summary>
        internal static readonly MusicManagerAgent Agent = new MusicManagerAgent();
        readonly MusicManager _manager = new MusicManager();
        readonly Track[] _tracks;

        public QueueTests()
        {
            if (Directory.Exists("isostore:")) Directory.Delete("isostore:", true);
            DataTests.Rebuild();
            _tracks = DataTests.AddLibrary();
            // The now-playing update shows the app's default album art.
            var art = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets/Images/default_album_med.png");
            Directory.CreateDirectory(Path.GetDirectoryName(art));
            File.WriteAllBytes(art, new byte[0]);
        }

        static void Repeat(int flag)
        {
            var settings = Helper.GetAppSettings();
            settings.RepeatFlag = flag;
            Helper.SaveAppSettings(settings);
        }

        static string Name(PlaylistItem item)
        {
            return item.TrackDto == null ? null : item.TrackDto.TrackName;
        }

        [Fact]
        public void NextAndPreviousWrapAndTheListEndsWithoutRepeat()
        {
            _manager.InitPlaylist(artistId: 1, currentTrackNumber: 2);

            Assert.Equal("D", Name(Agent.GetFirstTrack()));
            Assert.Equal("A", Name(Agent.GetNextTrack(skipNext: true)));
            Assert.Equal("D", Name(Agent.GetPreviousTrack()));
            Repeat(1);
            Assert.Equal("A", Name(Agent.GetNextTrack(trackEnded: true)));
            Agent.GetPreviousTrack();
            Repeat(0);
            Assert.Null(Name(Agent.GetNextTrack(trackEnded: true)));
        }

        [Fact]
        public void RepeatOneReplaysUntilASkipTurnsItOff()
        {
            _manager.InitPlaylist(artistId: 1, currentTrackNumber: 1);
            Agent.GetFirstTrack();
            Repeat(RepeatType.RepeatingOneSong);

            Assert.Equal("C", Name(Agent.GetNextTrack(trackEnded: true)));
            Assert.Equal("D", Name(Agent.GetNextTrack(skipNext: true)));
            Assert.Equal(RepeatType.NoRepeat, Helper.GetAppSettings().RepeatFlag);
        }

        [Fact]
        public void ShuffleGoesOnFromTheTappedOrPlayingSong()
        {
            _manager.InitPlaylist(artistId: 1, currentTrackNumber: 1);
            var c = Agent.GetFirstTrack().TrackDto.Id;
            // Shuffle switched on from the now-playing page, in a known order.
            _manager.InitPlaylist(PlaylistType.Artist, null, 0, true, c);
            Agent.ShuffledTracks = new List<Guid> { c, _tracks[2].Id, _tracks[1].Id };

            Assert.Equal("D", Name(Agent.GetNextTrack(skipNext: true)));
            Assert.Equal("C", Name(Agent.GetPreviousTrack()));
            // A playlist started while shuffling is shuffled anew.
            _manager.InitPlaylist(PlaylistType.Playlist, DbFactory.Get(false).Playlists.Single().Id, 0, true);
            Agent.GetFirstTrack();
            Assert.Equal(2, Agent.ShuffledTracks.Count);

            // A new start while shuffling plays the tapped song first.
            _manager.InitPlaylist(artistId: 1, currentTrackNumber: 2);
            Assert.Equal("D", Name(Agent.GetFirstTrack()));
        }

        [Fact]
        public void ShuffleOffGoesOnAfterThePlayingSongInTheListsOrder()
        {
            // The playlist holds D, C; all songs by name are A, B, C, D.
            var playlistId = DbFactory.Get(false).Playlists.Single().Id;
            foreach (var list in new[] { Tuple.Create(PlaylistType.Playlist, (Guid?)playlistId, 0, "C"), Tuple.Create(PlaylistType.Songs, (Guid?)null, 2, "D") })
            {
                _manager.InitPlaylist(list.Item1, list.Item2, list.Item3, true);
                var playing = Agent.GetFirstTrack().TrackDto.Id;
                _manager.InitPlaylist(list.Item1, null, 0, false, playing);
                Assert.Equal(list.Item4, Name(Agent.GetNextTrack(skipNext: true)));
            }
        }

        [Fact]
        public void ASongListWithoutItsSongGivesNoTrack()
        {
            _manager.InitPlaylist(PlaylistType.Song);
            Assert.Null(Agent.GetFirstTrack().TrackDto);
        }

        [Fact]
        public void TheIndexFromALinkPicksInTheListsOwnOrder()
        {
            _manager.InitPlaylistExternal("Artist", "1", "0");
            Assert.Equal("A", Name(Agent.GetFirstTrack()));

            var playlistId = DbFactory.Get(false).Playlists.Single().Id;
            _manager.InitPlaylistExternal("Playlist", playlistId.ToString(), "1");
            Assert.Equal("C", Name(Agent.GetFirstTrack()));
        }
    }
}
