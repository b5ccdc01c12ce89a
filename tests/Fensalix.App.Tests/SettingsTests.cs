/*
 * Signs in and syncs with album art, then plants an artist art file. On the settings page it
 * toggles IgnoreTheAndA, cancels and then confirms the sync-time reset, and confirms both art
 * deletions. It then checks the three prompts, the emptied folders and the saved settings.
 */
using System.IO;
using Fensalix.Core;
using Xunit;

namespace Fensalix.App.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsAskThenResetDeleteAndKeepTheToggle()
        {
            using (var phone = new PhoneSession())
            {
                phone.Script("type Email user@example.com", "type Password secret", "tap SignInAsync", "ok", "ok");
                var media = Path.Combine(phone.DataDir, "isostore:", "Shared", "Media");
                var artistArt = Path.Combine(phone.DataDir, "isostore:", "ArtistArt");
                // Creates the ArtistArt folder with an empty 1.jpg, so the artist art deletion has
                // a file to remove.
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(artistArt).FullName, "1.jpg"), "");
                // These preconditions show that the sync put album art into Shared/Media and
                // stored a nonzero RequestTime.
                Assert.NotEmpty(Directory.GetFiles(media));
                Assert.NotEqual(0, Helper.GetAppSettings().RequestTime);

                // The first ResetLastSyncTime is cancelled, and a second ok follows each confirmed
                // action.
                var shown = phone.Script("tap Settings", "tap IgnoreTheAndA", "tap ResetLastSyncTime", "cancel", "tap ResetLastSyncTime", "ok", "ok",
                    "tap DeleteAlbumArt", "ok", "ok", "tap DeleteArtistArt", "ok", "ok", "back");
                Assert.Contains("message: Reset Last Sync Time: Are you sure you would like to reset the last sync time? [ok/cancel]", shown);
                Assert.Contains("message: Delete Album Art: Are you sure you would like to delete all album art? [ok/cancel]", shown);
                Assert.Contains("message: Delete Artist Art: Are you sure you would like to delete all artist art? [ok/cancel]", shown);
                Assert.Empty(Directory.GetFiles(media));
                Assert.Empty(Directory.GetFiles(artistArt));
                var settings = Helper.GetAppSettings();
                Assert.True(settings.IgnoreTheAndA);
                Assert.Equal(0, settings.RequestTime);
            }
        }
    }
}
