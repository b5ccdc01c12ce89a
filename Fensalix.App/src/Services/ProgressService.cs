/*
 * Drives one shared phone tray ProgressIndicator. Once Activate hooks a frame's Navigated event,
 * each page navigated to gets that same indicator attached as its system-tray progress indicator.
 * Show, UpdateStatus, UpdateProgress and Hide change the indicator only through the dispatcher, so
 * they can be called from any thread. Their changes run later on the UI thread, in the order they
 * were queued. Activate must run before Deactivate, which unhooks the handler from the stored
 * frame.
 */
namespace Fensalix.App.Services
{
    using System.Windows;
    using System.Windows.Navigation;

    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;

    public class ProgressService : IProgressService
    {
        #region Constants and Fields

        /// <summary>
        /// A single instance is shared by every page, so the text and value set on one page carry
        /// over to the next page after navigation.
        /// </summary>
        private readonly ProgressIndicator _progressIndicator;

        private PhoneApplicationFrame _phoneApplicationFrame;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Used to show progress in the tray UI
        /// </summary>
        public ProgressService()
        {
            _progressIndicator = new ProgressIndicator();
        }

        #endregion

        #region Public Methods

        public void Activate(PhoneApplicationFrame phoneApplicationFrame)
        {
            _phoneApplicationFrame = phoneApplicationFrame;
            _phoneApplicationFrame.Navigated += RootFrameOnNavigated;
        }

        public void Deactivate()
        {
            _phoneApplicationFrame.Navigated -= RootFrameOnNavigated;
        }

        #endregion

        #region Methods

        private void RootFrameOnNavigated(object sender, NavigationEventArgs args)
        {
            var page = args.Content as PhoneApplicationPage;
            if (page == null)
            {
                return;
            }

            // Only pages reached after Activate get the indicator; a page already on screen when
            // Activate runs is not touched here.
            page.SetValue(SystemTray.ProgressIndicatorProperty, _progressIndicator);
        }

        #endregion

        #region IProgressService Members

        /// <summary>
        /// Puts a message in the tray
        /// </summary>
        public void Show(bool isIndeterminate = true, string text = null)
        {
            Deployment.Current.Dispatcher.BeginInvoke(
                () =>
                {
                    _progressIndicator.Value = 0;
                    _progressIndicator.IsIndeterminate = isIndeterminate;
                    _progressIndicator.Text = text;
                    _progressIndicator.IsVisible = true;
                });
        }

        public void UpdateStatus(string status)
        {
            Deployment.Current.Dispatcher.BeginInvoke(
                () =>
                    {
                        _progressIndicator.Text = status;
                    });
        }

        /// <summary>
        /// Calling this with no status clears the text, because status defaults to null and is
        /// always assigned.
        /// </summary>
        public void UpdateProgress(float progress, string status = null)
        {
            Deployment.Current.Dispatcher.BeginInvoke(
                () =>
                    {
                        _progressIndicator.Value = progress;
                        _progressIndicator.Text = status;
                    });
        }

        /// <summary>
        /// Hides the tray
        /// </summary>
        public void Hide()
        {
            // Resets every field that Show sets, so the next Show starts again from value 0 with
            // fresh text.
            Deployment.Current.Dispatcher.BeginInvoke(
                () =>
                    {
                        _progressIndicator.Value = 0;
                        _progressIndicator.IsIndeterminate = false;
                        _progressIndicator.Text = null;
                        _progressIndicator.IsVisible = false;
                    });
        }
        #endregion
    }
}
