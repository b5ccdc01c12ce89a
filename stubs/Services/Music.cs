// Stand-in for the cloud music service: the xt cookie, the track feed, playlists, library status,
// stream URLs, the streams and album art, from data/library.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;

namespace FensalixServices
{
    public class Library
    {
        public List<Song> Tracks { get; set; }
        public List<Playlist> Playlists { get; set; }
    }

    public class Song
    {
        public int N { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Genre { get; set; }
        public int Track { get; set; }
        public int Year { get; set; }
        public int Ms { get; set; }
        /// <summary>Album art id, served at /art/{Art}; none when null.</summary>
        public string Art { get; set; }
        /// <summary>Changes newer than a client's lastUpdated are in its next differential feed.</summary>
        public long Modified { get; set; }
        public bool Deleted { get; set; }
    }

    public class Playlist
    {
        public int N { get; set; }
        public string Title { get; set; }
        public bool Magic { get; set; }
        public List<int> Tracks { get; set; }
    }

    public partial class Server
    {
        const int PageSize = 4;

        /// <summary>The service's ids of tracks (kind 1), playlists (2) and playlist entries (3).</summary>
        public static string Id(int kind, int n)
        {
            return string.Format("00000000-0000-0000-{0:x4}-{1:x12}", kind, n);
        }

        Account Music(HttpListenerContext c, string xt)
        {
            var account = Authed(c.Request, xt ?? "");
            if (account == null) Text(c, 401, "Unauthorized");
            return account;
        }

        void Listen(HttpListenerContext c)
        {
            var account = Authed(c.Request, null);
            if (account == null)
            {
                Text(c, 401, "Unauthorized");
                return;
            }
            c.Response.SetCookie(new Cookie("xt", Xt(account), "/"));
            // The listen page sets the xt cookie but sends an empty HTML body, where the real
            // service answers with its web player page.
            Send(c, 200, "text/html", new byte[0]);
        }

        void LoadAllTracks(HttpListenerContext c)
        {
            var form = Form(c.Request);
            var account = Music(c, Get(form, "xt"));
            if (account == null) return;
            var json = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Get(form, "json"));
            long since = Convert.ToInt64(json["lastUpdated"]);
            int start = int.Parse((string)json["continuationToken"]);
            var tracks = Load<Library>("library.json").Tracks;
            // A first feed (lastUpdated 0) holds the live tracks; a later one every change since.
            var changed = tracks.Where(t => since == 0 ? !t.Deleted : t.Modified > since).ToList();
            string next = start + PageSize < changed.Count ? (start + PageSize).ToString() : null;
            var auth = c.Request.Headers["Authorization"];
            int n = int.Parse(auth.Substring(auth.IndexOf("-auth") + 5));
            c.Response.Headers["Update-Client-Auth"] = account.Sid + "-auth" + (n + 1);
            var host = c.Request.Url.Authority;
            Json(c, new
            {
                playlistId = "all",
                requestTime = tracks.Select(t => t.Modified).DefaultIfEmpty(0).Max(),
                continuationToken = next,
                differentialUpdate = since > 0,
                continuation = next != null,
                playlist = changed.Skip(start).Take(PageSize).Select(t => new
                {
                    id = Id(1, t.N),
                    title = t.Title,
                    artist = t.Artist,
                    album = t.Album,
                    genre = t.Genre,
                    track = t.Track,
                    year = t.Year,
                    durationMillis = t.Ms,
                    albumArtUrl = t.Art == null ? null : "//" + host + "/art/" + t.Art,
                    artistNorm = t.Artist.ToLowerInvariant(),
                    albumNorm = t.Album.ToLowerInvariant(),
                    deleted = t.Deleted
                })
            });
        }

        void LoadPlaylist(HttpListenerContext c)
        {
            if (Music(c, Get(Form(c.Request), "xt")) == null) return;
            var library = Load<Library>("library.json");
            var live = new HashSet<int>(library.Tracks.Where(t => !t.Deleted).Select(t => t.N));
            Func<bool, object> lists = magic => library.Playlists.Where(p => p.Magic == magic).Select(p => new
            {
                playlistId = Id(2, p.N),
                title = p.Title,
                playlist = p.Tracks.Where(live.Contains).Select(t => new { id = Id(1, t), playlistEntryId = Id(3, p.N * 1000 + t) }),
                unavailableTrackCount = p.Tracks.Count(t => !live.Contains(t)),
                continuation = false
            });
            Json(c, new { playlists = lists(false), magicPlaylists = lists(true) });
        }

        void GetStatus(HttpListenerContext c)
        {
            if (Music(c, Get(Form(c.Request), "xt")) == null) return;
            var tracks = Load<Library>("library.json").Tracks;
            Json(c, new
            {
                availableTracks = tracks.Count(t => !t.Deleted),
                totalTracks = tracks.Count,
                uploadStatus = new object[0],
                advertisedPromoPacks = new object[0]
            });
        }

        Song Live(string id)
        {
            return Load<Library>("library.json").Tracks.FirstOrDefault(t => !t.Deleted && Id(1, t.N) == id);
        }

        void Play(HttpListenerContext c)
        {
            var xt = c.Request.Cookies["xt"];
            if (Music(c, xt == null ? null : xt.Value) == null) return;
            var track = Live(c.Request.QueryString["songid"]);
            if (track == null) Text(c, 404, "Not found");
            else Json(c, new { url = "http://" + c.Request.Url.Authority + "/stream/" + Id(1, track.N) });
        }

        void Stream(HttpListenerContext c, string id)
        {
            var track = Live(id);
            if (track == null) Text(c, 404, "Not found");
            else Send(c, 200, "audio/wav", Wav(track.Ms));
        }

        /// <summary>Answers with or without a size suffix such as =s130-c.</summary>
        void Art(HttpListenerContext c, string art)
        {
            // Any size suffix is dropped and ignored, so every size gets the same blank 16x16 PNG,
            // while the real service returns the album's actual picture.
            art = art.Split('=')[0];
            Png(c, Load<Library>("library.json").Tracks.Any(t => t.Art == art));
        }
    }
}
