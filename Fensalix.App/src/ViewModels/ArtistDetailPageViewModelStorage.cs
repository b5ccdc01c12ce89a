/*
 * Configures Caliburn.Micro storage for the artist detail page. The active item index is kept in
 * phone state, and the selected artist id in app settings.
 */
namespace Fensalix.App.ViewModels
{
    using Caliburn.Micro;

    public class ArtistDetailPageViewModelStorage : StorageHandler<ArtistDetailPageViewModel>
    {
        public override void Configure()
        {
            this.ActiveItemIndex().InPhoneState();
            Property(p => p.SelectedArtistId).InAppSettings();
        }
    }
}
