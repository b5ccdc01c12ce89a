/*
 * Opens a view model in a Telerik RadWindow: Caliburn.Micro locates and binds the view, each
 * setting is written into a window property by reflection, and the window opens at once. ShowPopup
 * and both ShowDialog forms share the private Show, so each returns as soon as the window is open.
 * The generic ShowDialog hands back a task that completes on the window's Closed event. When the
 * view model can be deactivated, closing it closes the window and closing the window closes it,
 * through one shared flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using Telerik.Windows.Controls;

namespace Fensalix.App.Framework {
    /// <summary>
    /// Shows a view model's view in a RadWindow; settings name RadWindow properties (Placement,
    /// WindowSizeMode). Closing the view model closes the window and the other way round.
    /// </summary>
    public class RadWindowManager : IRadWindowManager {
        public void ShowPopup(object viewModel, object context = null, IDictionary<string, object> settings = null) {
            Show(viewModel, context, settings);
        }

        public void ShowDialog(object viewModel, object context = null, IDictionary<string, object> settings = null) {
            Show(viewModel, context, settings);
        }

        /// <summary>
        /// Completes with the view model once its window has closed.
        /// </summary>
        public Task<TDialog> ShowDialog<TDialog>(Action<TDialog> initialization, IDictionary<string, object> settings = null) {
            var viewModel = IoC.Get<TDialog>();
            initialization(viewModel);
            var result = new TaskCompletionSource<TDialog>();
            // The task completes with the same instance that initialization received, so the
            // caller reads its results from the view model after the close.
            Show(viewModel, null, settings).Closed += (s, e) => result.SetResult(viewModel);
            return result.Task;
        }

        private static RadWindow Show(object viewModel, object context, IDictionary<string, object> settings) {
            var view = ViewLocator.LocateForModel(viewModel, null, context);
            var window = new RadWindow { Content = view };
            ViewModelBinder.Bind(viewModel, view, context);
            if (settings != null) {
                foreach (var setting in settings) {
                    // Each key must name a public RadWindow property, and each value must already
                    // have that property's type, because it is set without conversion.
                    typeof(RadWindow).GetProperty(setting.Key).SetValue(window, setting.Value, null);
                }
            }

            // Both handlers share this flag so that the close is handled only once. Closing the
            // view model sets IsOpen false, and the Closed event that follows sees the flag
            // already set, so it does not deactivate the view model again.
            var closed = false;
            var deactivator = viewModel as IDeactivate;
            if (deactivator != null) {
                deactivator.Deactivated += (s, e) => {
                    if (e.WasClosed && !closed) {
                        closed = true;
                        window.IsOpen = false;
                    }
                };
                window.Closed += (s, e) => {
                    if (!closed) {
                        closed = true;
                        deactivator.Deactivate(true);
                    }
                };
            }

            var activator = viewModel as IActivate;
            if (activator != null) {
                activator.Activate();
            }
            window.IsOpen = true;
            return window;
        }
    }
}
