namespace Fensalix.Google
{
    /// <summary>
    /// What ClientLogin signs in with. CaptchaAnswer and CaptchaToken are set only to answer an
    /// earlier captcha challenge.
    /// </summary>
    public class GDataCredentials
    {
        private readonly string _password;

        public GDataCredentials(string username, string password)
        {
            Username = username;
            _password = password;
        }

        public string Username { get; set; }

        public string AccountType { get; set; }

        public string CaptchaAnswer { get; set; }

        public string CaptchaToken { get; set; }

        public string GetPassword()
        {
            return _password;
        }
    }
}
