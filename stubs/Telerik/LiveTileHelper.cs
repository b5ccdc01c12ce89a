// Stand-in for Telerik's RadExtendedTileData and LiveTileHelper: tiles made through the phone's ShellTile.
using System;
using System.Linq;
using Microsoft.Phone.Shell;

namespace Telerik.Windows.Controls {
    public class RadExtendedTileData {
        public string Title { get; set; }
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public Uri BackgroundImage { get; set; }
        public Uri BackBackgroundImage { get; set; }
        public int? Count { get; set; }
    }

    public static class LiveTileHelper {
        /// <summary>Updates the tile that opens navigationUri, or pins a new one.</summary>
        public static void CreateOrUpdateTile(RadExtendedTileData data, Uri navigationUri) {
            var tileData = new StandardTileData {
                Title = data.Title,
                BackTitle = data.BackTitle,
                BackContent = data.BackContent,
                BackgroundImage = data.BackgroundImage,
                BackBackgroundImage = data.BackBackgroundImage,
                Count = data.Count
            };
            var tile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.OriginalString == navigationUri.OriginalString);
            if (tile != null) tile.Update(tileData);
            else ShellTile.Create(navigationUri, tileData);
        }
    }
}
