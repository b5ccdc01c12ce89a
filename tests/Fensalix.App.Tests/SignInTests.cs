/*
 * Drives the login dialog through a captcha challenge and its answer, and checks that the email is
 * remembered across a sign-out. It also covers the messages and disabled states that bad input
 * brings. Sid and AuthToken are read back from the saved app settings after each step.
 */
using Fensalix.Core;
using Xunit;

namespace Fensalix.App.Tests
{
    public class SignInTests
    {
        [Fact]
        public void CaptchaSignInRemembersTheEmailAndSignOutClearsTheToken()
        {
            using (var phone = new PhoneSession())
            {
                // RememberEmail is set before the first attempt, so the email is still filled in
                // when the dialog opens again after sign-out.
                var shown = phone.Script("type Email captcha@example.com", "type Password secret", "tap RememberEmail", "tap SignInAsync", "show");
                Assert.Contains("dialog: IsCaptchaChallenge = True", shown);
                // The right answer signs in and closes the dialog. Cancel answers the prompt that
                // follows, and the bar then offers sign out.
                shown = phone.Script("type CaptchaAnswer fensal", "tap SignInAsync", "cancel", "show");
                Assert.Contains("dialog: closed", shown);
                Assert.Contains(shown, line => line.StartsWith("page: ApplicationBar") && line.EndsWith("about, sign out]"));
                Assert.Equal("sid2", Helper.GetAppSettings().Sid);

                Assert.Contains("message: Sign out: Are you sure you would like to sign out? [ok/cancel]", phone.Script("tap SignInOut", "ok"));
                Assert.Null(Helper.GetAppSettings().AuthToken);

                // While signed out, SignInOut opens the dialog instead of asking for confirmation,
                // and Cancel closes it.
                shown = phone.Script("tap SignInOut", "show", "tap Cancel");
                Assert.Contains("dialog: Email = captcha@example.com", shown);
                Assert.Contains("dialog: closed", shown);
            }
        }

        [Fact]
        public void LoginRules()
        {
            using (var phone = new PhoneSession())
            {
                // CanSignIn: no password, no sign-in.
                Assert.Contains("error: InvalidOperationException: SignInAsync is disabled", phone.Script("type Email user@example.com", "tap SignInAsync"));
                // A wrong password and an account the service rejects for another reason show
                // different messages, each dismissed with ok.
                Assert.Contains("message: Incorrect email or password.: Please try again. [ok]", phone.Script("type Password wrong", "tap SignInAsync", "ok"));
                Assert.Contains("message: Unknown error.: Please try again. [ok]", phone.Script("type Email terms@example.com", "type Password secret", "tap SignInAsync", "ok"));

                // A wrong captcha answer brings a new challenge and clears the answer; then it needs one again.
                var shown = phone.Script("type Email captcha@example.com", "tap SignInAsync", "type CaptchaAnswer wrong", "tap SignInAsync", "show", "tap SignInAsync");
                Assert.Contains("dialog: CaptchaAnswer = null", shown);
                // With the answer cleared, CanSignIn is false and the third tap is refused.
                Assert.Contains("dialog: CanSignIn = False", shown);
                Assert.Contains("error: InvalidOperationException: SignInAsync is disabled", shown);
            }
        }
    }
}
