namespace Fensalix.App.ViewModels
{
    using Caliburn.Micro;

    /// <summary>
    /// The selected playlist id is kept in app settings across launches.
    /// </summary>
    public class PlaylistDetailPageViewModelStorage : StorageHandler<PlaylistDetailPageViewModel>
    {
        public override void Configure()
        {
            // The cast to object lets a value-type id be selected.
            Property(p => (object)p.SelectedPlaylistId).InAppSettings();
        }
    }
}
