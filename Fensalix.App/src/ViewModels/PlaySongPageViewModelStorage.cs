/*
 * Registers a storage handler for the play song page whose empty Configure keeps no state.
 */
namespace Fensalix.App.ViewModels
{
    using Caliburn.Micro;

    public class PlaySongPageViewModelStorage : StorageHandler<PlaySongPageViewModel>
    {
        public override void Configure()
        {
        }
    }
}
