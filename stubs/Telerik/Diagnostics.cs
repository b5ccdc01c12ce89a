// Stand-in for Telerik's RadDiagnostics and ApplicationUsageHelper (Telerik.Windows.Controls).
using System.Windows;
using Microsoft.Phone.Tasks;

namespace Telerik.Windows.Controls {
    public enum MessageBoxButtons { OK, OKCancel }

    public class MessageBoxInfoModel {
        public string Title { get; set; }
        public string Content { get; set; }
        public MessageBoxButtons Buttons { get; set; }
    }

    /// <summary>On an unhandled exception asks with MessageBoxInfo; OK mails the report to EmailTo.</summary>
    public class RadDiagnostics {
        public string EmailTo { get; set; }
        public bool HandleUnhandledException { get; set; }
        public MessageBoxInfoModel MessageBoxInfo { get; set; }

        public void Init() {
            if (HandleUnhandledException) Application.Current.UnhandledException += OnUnhandledException;
        }

        private void OnUnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e) {
            var buttons = MessageBoxInfo.Buttons == MessageBoxButtons.OK ? MessageBoxButton.OK : MessageBoxButton.OKCancel;
            if (MessageBox.Show(MessageBoxInfo.Content, MessageBoxInfo.Title, buttons) != MessageBoxResult.OK) return;
            new EmailComposeTask { To = EmailTo, Subject = MessageBoxInfo.Title, Body = e.ExceptionObject.ToString() }.Show();
        }
    }

    /// <summary>Counts the app's starts per version.</summary>
    public static class ApplicationUsageHelper {
        public static string ApplicationVersion { get; private set; }
        public static int ApplicationRunsCountForCurrentVersion { get; private set; }

        /// <summary>
        /// The count lives only in memory here and restarts with each process, whereas Telerik's
        /// helper keeps it in isolated storage across launches.
        /// </summary>
        public static void Init(string version) {
            if (version != ApplicationVersion) ApplicationRunsCountForCurrentVersion = 0;
            ApplicationVersion = version;
            ApplicationRunsCountForCurrentVersion++;
        }
    }
}
