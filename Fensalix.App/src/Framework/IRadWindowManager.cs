/*
 * Declares ways to show a view model as a popup or a dialog, each with optional context and
 * settings. The generic overload instead takes an initialization callback for a TDialog and
 * returns a task of TDialog.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using System.Windows;
namespace Fensalix.App.Framework {
    public interface IRadWindowManager {
        void ShowPopup(object viewModel, object context = null, IDictionary<string, object> settings = null);
        void ShowDialog(object viewModel, object context = null, IDictionary<string, object> settings = null);
        Task<TDialog> ShowDialog<TDialog>(Action<TDialog> initialization, IDictionary<string, object> settings = null);
    }
}
