/*
 * Registers the album detail view model's SelectedAlbumId to be saved and restored through the
 * phone's application settings.
 */
using Caliburn.Micro;

namespace Fensalix.App.ViewModels
{
    public class AlbumDetailPageViewModelStorage : Caliburn.Micro.StorageHandler<AlbumDetailPageViewModel>
    {
        public override void Configure()
        {
            Property(p => p.SelectedAlbumId)
                .InAppSettings();
        }
    }
}
