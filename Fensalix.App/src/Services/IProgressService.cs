/*
 * Declares a progress display tied to a PhoneApplicationFrame through Activate and Deactivate.
 * Show defaults to indeterminate with no status.
 */
using Fensalix.App.Framework;
using Microsoft.Phone.Controls;
namespace Fensalix.App.Services {
    public interface IProgressService {
        void Activate(PhoneApplicationFrame rootFrame);
        void Deactivate();        
        void Show(bool isIndeterminate = true, string status = null);
        void UpdateStatus(string status);
        void UpdateProgress(float progress, string status = null);
        void Hide();
    }        
}
