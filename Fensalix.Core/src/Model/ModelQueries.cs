/*
 * Compiles LINQ to SQL count queries once, when the type loads, and exposes them as delegates that
 * take a FensalixDatabaseContext and an optional id. Four of them count Tracks rows: by artist, by
 * album, by genre, or all rows. The fifth counts PlaylistTracks rows for one playlist.
 */
using System;
using System.Data.Linq;
using System.Linq;

namespace Fensalix.Core.Model
{
    /// <summary>
    /// Track counts as compiled queries, so other compiled queries can call them. Each counts the
    /// same rows that the matching index query steps through.
    /// </summary>
    public static class ModelQueries
    {
        /// <summary>
        /// The compiled delegate does not hold a context; the caller passes one on each call, so
        /// the same delegate works with any FensalixDatabaseContext instance.
        /// </summary>
        public static readonly Func<FensalixDatabaseContext, int?, int> GetTotalNumberOfArtist =
            CompiledQuery.Compile<FensalixDatabaseContext, int?, int>((ctx, artistId) => ctx.Tracks.Count(t => t.ArtistId == artistId));

        public static readonly Func<FensalixDatabaseContext, int?, int> GetTotalNumberOfAlbum =
            CompiledQuery.Compile<FensalixDatabaseContext, int?, int>((ctx, albumId) => ctx.Tracks.Count(t => t.AlbumId == albumId));

        public static readonly Func<FensalixDatabaseContext, int> GetTotalNumberOfTracks =
            CompiledQuery.Compile<FensalixDatabaseContext, int>(ctx => ctx.Tracks.Count());

        public static readonly Func<FensalixDatabaseContext, Guid?, int> GetTotalNumberOfPlaylist =
            CompiledQuery.Compile<FensalixDatabaseContext, Guid?, int>((ctx, playlistId) => ctx.PlaylistTracks.Count(p => p.PlaylistId == playlistId));

        public static readonly Func<FensalixDatabaseContext, int?, int> GetTotalNumberOfGenre =
            CompiledQuery.Compile<FensalixDatabaseContext, int?, int>((ctx, genreId) => ctx.Tracks.Count(t => t.GenreId == genreId));
    }
}
