using System;
using System.Threading;

namespace Fensalix.App.Framework {
    /// <summary>
    /// Counts open watches; safe to call from worker threads.
    /// </summary>
    public class BusyWatcher : IBusyWatcher {
        private int _watches;

        public bool IsBusy {
            get { return _watches > 0; }
        }

        /// <summary>
        /// Adds a watch; disposing the ticket removes it again.
        /// </summary>
        public BusyWatcherTicket GetTicket() {
            return new BusyWatcherTicket(this);
        }

        public void AddWatch() {
            Interlocked.Increment(ref _watches);
        }

        public void RemoveWatch() {
            Interlocked.Decrement(ref _watches);
        }

        public class BusyWatcherTicket : IDisposable {
            private readonly BusyWatcher _parent;

            public BusyWatcherTicket(BusyWatcher parent) {
                _parent = parent;
                _parent.AddWatch();
            }

            public void Dispose() {
                _parent.RemoveWatch();
            }
        }
    }
}
