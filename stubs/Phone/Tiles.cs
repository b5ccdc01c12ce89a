// Stand-in for the Windows Phone SDK's Microsoft.Phone.Shell.ShellTile/StandardTileData and
// Microsoft.Devices.MediaHistory/MediaHistoryItem (the music hub). Both outlive a run: they are
// kept in files in the working directory (ShellTiles.xml, MediaHistory.xml).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace Microsoft.Phone.Shell
{
    public abstract partial class ShellTileData
    {
    }

    public partial class StandardTileData : ShellTileData
    {
        public string Title { get; set; }
        public int? Count { get; set; }
        public Uri BackgroundImage { get; set; }
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public Uri BackBackgroundImage { get; set; }
    }

    /// <summary>A tile on the start screen; the app's primary tile (link "/") always exists.</summary>
    public sealed partial class ShellTile
    {
        private const string FileName = "ShellTiles.xml";

        private ShellTile(Uri navigationUri, StandardTileData data)
        {
            NavigationUri = navigationUri;
            TileData = data;
        }

        public Uri NavigationUri { get; private set; }

        /// <summary>Stand-in helper: what the tile shows.</summary>
        public StandardTileData TileData { get; private set; }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { return Load(); }
        }

        /// <summary>
        /// Create only records the tile and returns. On the phone, creating a secondary tile also
        /// deactivates the app and brings the user to the start screen.
        /// </summary>
        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            var tiles = Load();
            if (tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString))
                throw new InvalidOperationException("Tiles can only be created once for the same NavigationUri.");
            var tile = new ShellTile(navigationUri, new StandardTileData());
            tile.Merge((StandardTileData)initialData);
            tiles.Add(tile);
            Save(tiles);
        }

        /// <summary>Values left null keep what the tile shows; empty ones clear it.</summary>
        public void Update(ShellTileData data)
        {
            Merge((StandardTileData)data);
            var tiles = Load();
            var index = tiles.FindIndex(t => t.NavigationUri.OriginalString == NavigationUri.OriginalString);
            if (index < 0) throw new InvalidOperationException("The tile was deleted.");
            tiles[index] = this;
            Save(tiles);
        }

        public void Delete()
        {
            if (NavigationUri.OriginalString == "/") throw new InvalidOperationException("The application tile cannot be deleted.");
            var tiles = Load();
            tiles.RemoveAll(t => t.NavigationUri.OriginalString == NavigationUri.OriginalString);
            Save(tiles);
        }

        private void Merge(StandardTileData data)
        {
            var d = TileData;
            d.Title = data.Title ?? d.Title;
            d.Count = data.Count ?? d.Count;
            d.BackgroundImage = data.BackgroundImage ?? d.BackgroundImage;
            d.BackTitle = data.BackTitle ?? d.BackTitle;
            d.BackContent = data.BackContent ?? d.BackContent;
            d.BackBackgroundImage = data.BackBackgroundImage ?? d.BackBackgroundImage;
        }

        private static List<ShellTile> Load()
        {
            lock (typeof(ShellTile))
            {
                if (!File.Exists(FileName)) return new List<ShellTile> { new ShellTile(new Uri("/", UriKind.Relative), new StandardTileData()) };
                return XDocument.Load(FileName).Root.Elements("Tile").Select(e => new ShellTile(XamlLoader.ToUri((string)e.Attribute("NavigationUri")), new StandardTileData
                {
                    Title = (string)e.Attribute("Title"),
                    Count = (int?)e.Attribute("Count"),
                    BackgroundImage = ToUri((string)e.Attribute("BackgroundImage")),
                    BackTitle = (string)e.Attribute("BackTitle"),
                    BackContent = (string)e.Attribute("BackContent"),
                    BackBackgroundImage = ToUri((string)e.Attribute("BackBackgroundImage"))
                })).ToList();
            }
        }

        private static void Save(List<ShellTile> tiles)
        {
            lock (typeof(ShellTile))
                new XElement("Tiles", tiles.Select(t => new XElement("Tile",
                    new XAttribute("NavigationUri", t.NavigationUri.OriginalString),
                    Attr("Title", t.TileData.Title),
                    Attr("Count", t.TileData.Count),
                    Attr("BackgroundImage", t.TileData.BackgroundImage),
                    Attr("BackTitle", t.TileData.BackTitle),
                    Attr("BackContent", t.TileData.BackContent),
                    Attr("BackBackgroundImage", t.TileData.BackBackgroundImage)))).Save(FileName);
        }

        internal static XAttribute Attr(string name, object value)
        {
            if (value == null) return null;
            var uri = value as Uri;
            return new XAttribute(name, uri != null ? uri.OriginalString : value);
        }

        internal static Uri ToUri(string value)
        {
            return value == null ? null : XamlLoader.ToUri(value);
        }
    }
}

namespace Microsoft.Devices
{
    using Microsoft.Phone.Shell;

    public partial class MediaHistoryItem
    {
        private readonly Dictionary<string, string> _playerContext = new Dictionary<string, string>();

        public string Title { get; set; }

        public string Source { get; set; }

        public Stream ImageStream { get; set; }

        public IDictionary<string, string> PlayerContext
        {
            get { return _playerContext; }
        }

        /// <summary>Stand-in helper: the link the hub starts the app with (its default page and context).</summary>
        public Uri NavigationUri
        {
            get { return new Uri(Application.DefaultPage() + "?" + string.Join("&", _playerContext.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value))), UriKind.Relative); }
        }
    }

    /// <summary>The music hub: the now playing item and the history of recent plays (newest first).</summary>
    public sealed partial class MediaHistory
    {
        private const string FileName = "MediaHistory.xml";
        private static readonly MediaHistory _instance = new MediaHistory();

        public static MediaHistory Instance
        {
            get { return _instance; }
        }

        public MediaHistoryItem NowPlaying
        {
            get { return Load().Item1; }
            set
            {
                Read(value);
                var hub = Load();
                Save(value, hub.Item2);
            }
        }

        /// <summary>Stand-in helper: the hub's history list.</summary>
        public IList<MediaHistoryItem> History
        {
            get { return Load().Item2; }
        }

        public void WriteRecentPlay(MediaHistoryItem item)
        {
            Read(item);
            var hub = Load();
            hub.Item2.Insert(0, item);
            Save(hub.Item1, hub.Item2);
        }

        /// <summary>The hub copies the image: the stream is read to its end.</summary>
        private static void Read(MediaHistoryItem item)
        {
            if (item != null && item.ImageStream != null) item.ImageStream.CopyTo(Stream.Null);
        }

        private static Tuple<MediaHistoryItem, List<MediaHistoryItem>> Load()
        {
            lock (_instance)
            {
                if (!File.Exists(FileName)) return Tuple.Create((MediaHistoryItem)null, new List<MediaHistoryItem>());
                var root = XDocument.Load(FileName).Root;
                return Tuple.Create(root.Elements("NowPlaying").Select(ToItem).FirstOrDefault(), root.Elements("Recent").Select(ToItem).ToList());
            }
        }

        private static MediaHistoryItem ToItem(XElement e)
        {
            var item = new MediaHistoryItem { Title = (string)e.Attribute("Title"), Source = (string)e.Attribute("Source") };
            foreach (var c in e.Elements("Context")) item.PlayerContext[(string)c.Attribute("Key")] = (string)c.Attribute("Value");
            return item;
        }

        private static XElement ToXml(string name, MediaHistoryItem item)
        {
            return new XElement(name, ShellTile.Attr("Title", item.Title), ShellTile.Attr("Source", item.Source),
                item.PlayerContext.Select(p => new XElement("Context", new XAttribute("Key", p.Key), new XAttribute("Value", p.Value))));
        }

        private static void Save(MediaHistoryItem nowPlaying, List<MediaHistoryItem> recent)
        {
            lock (_instance)
                new XElement("MediaHistory", nowPlaying == null ? null : ToXml("NowPlaying", nowPlaying), recent.Select(i => ToXml("Recent", i))).Save(FileName);
        }
    }
}
