/*
 * Declares authorization state (token, sid, request time), an awaited bool check, saving and
 * sign-out.
 */
using System.Threading.Tasks;

namespace Fensalix.App.Services {
    public interface IAuthService {        
        Task<bool> EnsureAuthorized();
        bool IsAuthed { get; }
        string AuthToken { get; set; }
        string Sid { get; set; }
        long RequestTime { get; set; }
        void SaveAuthInfo();
        void SignOut();
    }        
}
