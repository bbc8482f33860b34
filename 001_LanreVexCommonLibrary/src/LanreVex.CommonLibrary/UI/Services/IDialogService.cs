using LanreVex.CommonLibrary.UI.ViewModels.Base;
using System;

namespace LanreVex.CommonLibrary.UI.Services
{
    /// <summary>
    /// Opens the view of a view model.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Shows the view of the view model and returns at once.
        /// </summary>
        void Show(BaseViewModel viewModel);

        /// <summary>
        /// Shows the view of the view model and returns when it is closed.
        /// </summary>
        bool? ShowDialog(BaseViewModel viewModel);

        /// <summary>
        /// Opens the view of the view model on its own thread; the view shows itself when the view model asks.
        /// </summary>
        void ShowInSeparateThread(BaseViewModel viewModel);
    }

    /// <summary>
    /// Carries the result a view model asks its view to close with; null closes a modal view
    /// without setting a result.
    /// </summary>
    public class DialogEventArgs : EventArgs
    {
        public DialogEventArgs(bool? dialogResult)
        {
            DialogResult = dialogResult;
        }

        public bool? DialogResult { get; }
    }
}
