/*
 * Keeps the playlist detail page's selected playlist id in app settings through Caliburn.Micro
 * storage.
 */
namespace Fensalix.App.ViewModels
{
    using Caliburn.Micro;

    public class PlaylistDetailPageViewModelStorage : StorageHandler<PlaylistDetailPageViewModel>
    {
        public override void Configure()
        {
            Property(p => p.SelectedPlaylistId).InAppSettings();
        }
    }
}
