/*
 * Gives a Caliburn.Micro conductor, which keeps one active item among its children, a shared set
 * of app services and live access to the phone's background audio player. Subclasses pass the
 * services through the protected constructor. The audio properties keep nothing and read the
 * player singleton each time they are accessed.
 */
using Caliburn.Micro;
using System.Collections.ObjectModel;
using Fensalix.App.Framework;
using Fensalix.App.Models;
using Fensalix.App.Services;
using Fensalix.Core.Services;

namespace Fensalix.App.Framework
{
    public class ExtendedConductor<T> : Conductor<T>.Collection.OneActive
    {
        /// <summary>
        /// This constructor leaves every service property null until a caller assigns it through
        /// its setter.
        /// </summary>
        public ExtendedConductor()
            : base()
        {}

        /// <summary>
        /// Because this constructor is protected, only derived view models can inject the services
        /// this way.
        /// </summary>
        protected ExtendedConductor(
            IPhoneService phoneService,
            INavigationService navigationService,
            IProgressService progressService,
            IBusyWatcher busyWatcher,
            ISharedData sharedData,
            IAuthService authService,
            ISyncService syncService,
            IMusicManager musicManager)
            : base()
        {
            this.PhoneService = phoneService;
            this.NavigationService = navigationService;
            this.ProgressService = progressService;
            this.BusyWatcher = busyWatcher;
            this.SharedData = sharedData;
            this.AuthService = authService;
            this.SyncService = syncService;
            this.MusicManager = musicManager;
        }

        public IPhoneService PhoneService { get; set; }
        public INavigationService NavigationService { get; set; }
        public IProgressService ProgressService { get; set; }
        public IBusyWatcher BusyWatcher { get; set; }
        public ISharedData SharedData { get; set; }
        public IAuthService AuthService { get; set; }
        public ISyncService SyncService { get; set; }
        public IMusicManager MusicManager { get; set; }
        /// <summary>
        /// Each getter below reads BackgroundAudioPlayer.Instance again, so the state, track and
        /// player it returns are current at the moment of access.
        /// </summary>
        public Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer Player
        {
            get { return Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance; }
        }
        public Microsoft.Phone.BackgroundAudio.PlayState PlayerState
        {
            get { return Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.PlayerState; }
        }
        public Microsoft.Phone.BackgroundAudio.AudioTrack AudioTrack
        {
            get { return Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Track; }
        }
    }
}
