/*
 * Pairs a request time with an auth token, the same two kinds of values AuthService stores.
 */
namespace Fensalix.App.Services
{
    public class SyncAllTracksResponse
    {
        public long RequestTime { get; set; }
        public string AuthToken { get; set; }
    }
}
