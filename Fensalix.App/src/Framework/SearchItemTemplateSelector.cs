/*
 * Picks a data template for each search result by the string in SearchDisplay.Descriptor. The
 * values genres, artists, albums, songs and playlists map to the five template properties, which
 * are assigned from outside. Any other descriptor falls back to the genres template.
 */
using Telerik.Windows.Controls;
using System;
using Fensalix.App.Models;
using System.Windows;
using System.Windows.Controls;
namespace Fensalix.App.Framework {
    public class SearchItemTemplateSelector : DataTemplateSelector {
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            var searchDisplay = item as SearchDisplay;
            // Items that are not a SearchDisplay, including null, throw here instead of getting a
            // template.
            if (searchDisplay == null) throw new NullReferenceException("searchDisplay");        

            // Matching is exact and case-sensitive, so "Artists" would not match "artists".
            switch (searchDisplay.Descriptor) {
                case "genres":
                    return GenresItemTemplate;
                case "artists":
                    return ArtistsItemTemplate;
                case "albums":
                    return AlbumsItemTemplate;
                case "songs":
                    return SongsItemTemplate;
                case "playlists":
                    return PlaylistsItemTemplate;
            }
            // A null or unknown descriptor, such as "tracks", lands here and gets the genres
            // template.
            return GenresItemTemplate;                   
        }       
        public DataTemplate ArtistsItemTemplate { get; set; }
        public DataTemplate AlbumsItemTemplate { get; set; }
        public DataTemplate SongsItemTemplate { get; set; }
        public DataTemplate PlaylistsItemTemplate { get; set; }
        public DataTemplate GenresItemTemplate { get; set; }
    }
}
