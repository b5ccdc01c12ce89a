/*
 * Pairs a Guid Id with a State string, serialized by Helper.
 */
namespace Fensalix.Core
{
    using System;

    public class BackgroundData
    {
        public Guid Id { get; set; }
        public string State { get; set; }
    }
}
