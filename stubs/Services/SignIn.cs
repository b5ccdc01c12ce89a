// Stand-in for the sign-in service's ClientLogin: key=value reply lines, its errors and its
// captcha challenge, from data/accounts.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace FensalixServices
{
    public class Account
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string Sid { get; set; }
        /// <summary>The ClientLogin Error this account always answers, e.g. AccountDisabled.</summary>
        public string Error { get; set; }
        /// <summary>When set, sign-in needs a captcha token issued here and this answer.</summary>
        public string Captcha { get; set; }
    }

    public partial class Server
    {
        readonly HashSet<string> _captchaTokens = new HashSet<string>();

        void ClientLogin(HttpListenerContext c)
        {
            var form = Form(c.Request);
            var account = Load<List<Account>>("accounts.json").FirstOrDefault(a => a.Email == Get(form, "Email"));
            if (account == null || account.Password != Get(form, "Passwd"))
            {
                Text(c, 403, "Error=BadAuthentication\n");
                return;
            }
            if (account.Error != null)
            {
                Text(c, 403, "Error=" + account.Error + "\n");
                return;
            }
            if (account.Captcha != null)
            {
                var token = Get(form, "logintoken");
                lock (_captchaTokens)
                {
                    // A token answers one challenge only.
                    if (token == null || Get(form, "logincaptcha") != account.Captcha || !_captchaTokens.Remove(token))
                    {
                        token = Guid.NewGuid().ToString("N");
                        _captchaTokens.Add(token);
                        Text(c, 403, "Error=CaptchaRequired\nCaptchaToken=" + token + "\nCaptchaUrl=Captcha?ctoken=" + token + "\n");
                        return;
                    }
                }
            }
            Text(c, 200, "SID=" + account.Sid + "\nLSID=" + account.Sid + "-l\nAuth=" + account.Sid + "-auth1\n");
        }

        void Captcha(HttpListenerContext c)
        {
            lock (_captchaTokens) Png(c, _captchaTokens.Contains(c.Request.QueryString["ctoken"] ?? ""));
        }

        /// <summary>
        /// The signed-in account whose token ("SID-authN") the Authorization header carries, when
        /// xt is that account's (or xt is not asked for); null otherwise.
        /// </summary>
        Account Authed(HttpListenerRequest req, string xt)
        {
            var auth = req.Headers["Authorization"] ?? "";
            return Load<List<Account>>("accounts.json").FirstOrDefault(a => a.Error == null && a.Sid != null
                && auth.StartsWith("GoogleLogin auth=" + a.Sid + "-auth") && (xt == null || xt == Xt(a)));
        }

        static string Xt(Account account)
        {
            return "xt-" + account.Sid;
        }
    }
}
