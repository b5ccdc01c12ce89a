/*
 * Holds the current auth token and session id. They are restored from app settings on construction
 * and written back after every change. EnsureAuthorized returns at once when a token exists;
 * otherwise it shows the login dialog and stores what it returns. SignOut clears both values and
 * saves the cleared state. Being authorized means only that AuthToken is non-empty.
 */
namespace Fensalix.App.Services
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Caliburn.Micro;
    using Framework;
    using Google;
    using ViewModels;
    using Telerik.Windows.Controls;

    public class AuthService : IAuthService
    {
        public AuthService(IGoogleService googleService, IRadWindowManager radWindowManager)
        {
            GoogleService = googleService;
            RadWindowManager = radWindowManager;
            // Loading here lets IsAuthed reflect a stored session before any method is called.
            LoadAuthInfo();
        }


        public IGoogleService GoogleService { get; set; }

        public IRadWindowManager RadWindowManager { get; set; }
        public bool IsAuthed
        {
            get { return !string.IsNullOrEmpty(AuthToken); }
        }

        public string AuthToken { get; set; }

        public string Sid { get; set; }

        /// <summary>
        /// RequestTime is loaded and saved with the token, but nothing in this class sets it
        /// otherwise.
        /// </summary>
        public long RequestTime { get; set; }

        public async Task<bool> EnsureAuthorized()
        {
            if (IsAuthed)
            {
                return true;
            }

            var settings = new Dictionary<string, object>
            {
                { "Placement", PlacementMode.Bottom },
                { "WindowSizeMode", WindowSizeMode.Fit },
            };
            // Awaits the dialog's close. The empty lambda leaves the view model as created, and
            // the settings place the window at the bottom, sized to fit.
            var loginViewModel = await RadWindowManager.ShowDialog<LoginViewModel>(x => { }, settings);
            // A null result means the dialog closed without a login, for example through
            // LoginViewModel.Cancel. Nothing is changed or saved then.
            if (loginViewModel.ClientLoginResult == null)
            {
                return false;
            }

            var clientLoginResult = loginViewModel.ClientLoginResult;
            AuthToken = clientLoginResult.AuthToken;
            Sid = clientLoginResult.Sid;
            // Saving at once lets a later construction load this token and skip the dialog.
            SaveAuthInfo();
            return true;
        }

        public void SignOut()
        {
            AuthToken = null;
            Sid = null;
            // Saving the nulls overwrites the stored values, so the next construction starts
            // signed out.
            SaveAuthInfo();
        }

        public void SaveAuthInfo()
        {
            var appSettings = Core.Helper.GetAppSettings();
            appSettings.RequestTime = RequestTime;
            appSettings.AuthToken = AuthToken;
            appSettings.Sid = Sid;
            Core.Helper.SaveAppSettings(appSettings);
        }

        private void LoadAuthInfo()
        {
            try
            {
                var appSettings = Core.Helper.GetAppSettings();
                RequestTime = appSettings.RequestTime;
                AuthToken = appSettings.AuthToken;
                Sid = appSettings.Sid;
            }
            catch
            {
                RequestTime = 0;
                AuthToken = null;
                Sid = null;
            }
        }
    }
}
