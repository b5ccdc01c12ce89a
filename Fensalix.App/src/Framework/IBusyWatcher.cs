/*
 * Declares busy tracking: an IsBusy flag, ticket retrieval, and add or remove watch calls.
 */
namespace Fensalix.App.Framework {
    public interface IBusyWatcher {
        bool IsBusy { get; }

        BusyWatcher.BusyWatcherTicket GetTicket();
        void AddWatch();
        void RemoveWatch();
    }
}
