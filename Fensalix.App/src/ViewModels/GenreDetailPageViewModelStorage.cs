/*
 * Has Caliburn keep GenreDetailPageViewModel's SelectedGenreId in application settings, so the
 * value is restored when the view model is rebuilt.
 */
namespace Fensalix.App.ViewModels
{
    using Caliburn.Micro;

    public class GenreDetailPageViewModelStorage : StorageHandler<GenreDetailPageViewModel>
    {
        public override void Configure()
        {
            Property(p => p.SelectedGenreId).InAppSettings();
        }
    }
}
