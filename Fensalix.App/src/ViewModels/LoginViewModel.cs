/*
 * Backs the sign-in dialog. It collects email, password and, after a CAPTCHA challenge, an answer,
 * then asks the Google service for a token. On success the result goes into ClientLoginResult and
 * the dialog closes; the caller reads that property afterwards, and null means no login. A
 * CaptchaRequiredException switches the dialog into challenge mode; other failures show a message
 * box. The remembered email is loaded on activation and saved on deactivation.
 */
namespace Fensalix.App.ViewModels
{
    using System;
    using System.Windows;
    using Caliburn.Micro;
    using Fensalix.App.Models;
    using Fensalix.Core;
    using Fensalix.Google;

    public class LoginViewModel : Screen
    {
        private string _email;
        private string _password;
        private bool _rememberEmail;
        private string _captchaAnswer;
        private bool _isCaptchaChallenge;
        private Uri _captchaImage;

        public LoginViewModel(ISharedData sharedData, IGoogleService googleService)
        {
            SharedData = sharedData;
            GoogleService = googleService;
        }

        public ISharedData SharedData { get; set; }

        public IGoogleService GoogleService { get; set; }

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                NotifyOfPropertyChange(() => Email);
                // CanSignIn is derived from Email, so its change is raised here too.
                NotifyOfPropertyChange(() => CanSignIn);
            }
        }

        /// <summary>
        /// Email and password must be non-blank; during a challenge the answer must be too. For
        /// example, email "a", password "b" and an empty answer give true normally but false in a
        /// challenge.
        /// </summary>
        public bool CanSignIn
        {
            get
            {
                if (!IsCaptchaChallenge)
                {
                    return !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(Password);
                }
                return !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(Password) && !string.IsNullOrWhiteSpace(CaptchaAnswer);
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                NotifyOfPropertyChange(() => Password);
                NotifyOfPropertyChange(() => CanSignIn);
            }
        }

        public bool RememberEmail
        {
            get { return _rememberEmail; }
            set
            {
                _rememberEmail = value;
                NotifyOfPropertyChange(() => RememberEmail);
            }
        }

        public string CaptchaAnswer
        {
            get { return _captchaAnswer; }
            set
            {
                _captchaAnswer = value;
                NotifyOfPropertyChange(() => CaptchaAnswer);
                NotifyOfPropertyChange(() => CanSignIn);
            }
        }

        /// <summary>
        /// Set only from the last CaptchaRequiredException and sent back with the answer. It raises
        /// no notification.
        /// </summary>
        public string CaptchaToken { get; set; }

        public bool IsCaptchaChallenge
        {
            get { return _isCaptchaChallenge; }
            set
            {
                _isCaptchaChallenge = value;
                // This does not raise CanSignIn, so SignInAsync raises it after setting this flag.
                NotifyOfPropertyChange(() => IsCaptchaChallenge);
            }
        }

        public Uri CaptchaImage
        {
            get { return _captchaImage; }
            set
            {
                _captchaImage = value;
                NotifyOfPropertyChange(() => CaptchaImage);
            }
        }

        public ClientLoginResult ClientLoginResult { get; set; }

        /// <summary>
        /// Being async void, callers cannot await it, so every failure from GetAuthTokenAsync is
        /// handled in the catch below.
        /// </summary>
        public async void SignInAsync()
        {
            try
            {
                ClientLoginResult = await GoogleService.GetAuthTokenAsync(Email, Password, CaptchaAnswer, CaptchaToken);
                // The result is assigned before closing, so EnsureAuthorized sees it once the
                // dialog returns. On failure the dialog stays open.
                TryClose();
                return;
            }
            catch (Exception exception)
            {
                if (exception is CaptchaRequiredException)
                {
                    var captchaRequiredException = exception as CaptchaRequiredException;
                    CaptchaToken = captchaRequiredException.Token;
                    // Clearing the old answer forces the new image to be answered, and CanSignIn
                    // turns false until one is typed.
                    CaptchaAnswer = null;
                    CaptchaImage = new Uri(captchaRequiredException.Url, UriKind.Absolute);
                    IsCaptchaChallenge = true;
                    NotifyOfPropertyChange(() => CanSignIn);
                }
                else
                {
                    var captionMessage = GetCaptionMessage(exception);
                    // MessageBox.Show takes the text first and then the caption, so Item2 is the
                    // body and Item1 the title.
                    MessageBox.Show(captionMessage.Item2, captionMessage.Item1, MessageBoxButton.OK);
                }
            }
        }

        public void Cancel()
        {
            // Null tells AuthService.EnsureAuthorized that the login was abandoned.
            ClientLoginResult = null;
            TryClose();
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            var appSettings = Helper.GetAppSettings();
            if (!appSettings.RememberEmail)
            {
                // Without the stored flag, the fields keep their current values.
                return;
            }
            RememberEmail = true;
            // A stored null email becomes an empty string.
            Email = appSettings.Email ?? string.Empty;
        }

        protected override void OnDeactivate(bool close)
        {
            // This runs on every deactivation, including close after success or cancel. Unticking
            // RememberEmail erases the stored email.
            base.OnDeactivate(close);
            var appSettings = Helper.GetAppSettings();
            if (RememberEmail)
            {
                appSettings.RememberEmail = true;
                appSettings.Email = Email;
            }
            else
            {
                appSettings.RememberEmail = false;
                appSettings.Email = null;
            }
            Helper.SaveAppSettings(appSettings);
        }

        /// <summary>
        /// Maps known failure types to a (caption, message) pair, first match winning. Any other
        /// exception gives the generic pair.
        /// </summary>
        protected Tuple<string, string> GetCaptionMessage(Exception exception)
        {
            if (exception is InvalidCredentialsException)
            {
                return new Tuple<string, string>("Incorrect email or password.", "Please try again.");
            }
            if (exception is AccountDeletedException)
            {
                return new Tuple<string, string>("Account deleted.", "Try another account.");
            }
            if (exception is AccountDisabledException)
            {
                return new Tuple<string, string>("Account disabled.", "Try another account.");
            }
            if (exception is NotVerifiedException)
            {
                return new Tuple<string, string>("Account not verified.", "Please verify account.");
            }
            if (exception is ServiceUnavailableException)
            {
                return new Tuple<string, string>("Service not available.", "Please try again later.");
            }
            return new Tuple<string, string>("Unknown error.", "Please try again.");
        }
    }
}
