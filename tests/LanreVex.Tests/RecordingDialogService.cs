/*
 * Replaces the UI dialog service for tests. Constructing it installs it as the static
 * BaseViewModel.DialogService, so every view model shown afterwards is appended to Shown instead
 * of opening a window. Modal message boxes are answered at once by executing their button command
 * with Answer, and ShowDialog always returns true. Views opened through ShowInSeparateThread are
 * tracked in a shared set between their show and close requests, and that set feeds the
 * MostShowingAtOnce peak.
 */
using LanreVex.CommonLibrary.UI.Services;
using LanreVex.CommonLibrary.UI.ViewModels;
using LanreVex.CommonLibrary.UI.ViewModels.Base;
using LanreVex.CommonLibrary.UI.ViewModels.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanreVex.Tests
{
    /// <summary>
    /// Records the view models the code asks to show; a message box is answered with <see cref="Answer"/>.
    /// </summary>
    public class RecordingDialogService : IDialogService
    {
        /// <summary>
        /// Holds views whose show request has fired and whose close request has not yet fired;
        /// being a set, a repeated show of the same view counts once.
        /// </summary>
        private readonly HashSet<BaseViewModel> _showing = new HashSet<BaseViewModel>();

        public RecordingDialogService()
        {
            // This is a static slot, so the instance constructed last receives every dialog raised
            // after it.
            BaseViewModel.DialogService = this;
        }

        public List<BaseViewModel> Shown { get; } = new List<BaseViewModel>();

        public MessageBoxButtonTypes Answer { get; set; } = MessageBoxButtonTypes.Ok;

        /// <summary>
        /// Gives the titles of recorded message boxes in the order they were shown, which lets
        /// tests compare them with the expected texts.
        /// </summary>
        public IEnumerable<string> Messages => Shown.OfType<MessageBox>().Select(messageBox => messageBox.Title);

        public void Show(BaseViewModel viewModel)
        {
            Shown.Add(viewModel);
        }

        public bool? ShowDialog(BaseViewModel viewModel)
        {
            Shown.Add(viewModel);

            if (viewModel is MessageBox messageBox)
            {
                // Clicks the button named by Answer before ShowDialog returns, so a caller of
                // MessageBox.Show gets Answer back as the clicked button.
                messageBox.ButtonClickCommand.Execute(Answer);
            }

            return true;
        }

        /// <summary>
        /// The most views opened by <see cref="ShowInSeparateThread"/> that were showing at once.
        /// </summary>
        public int MostShowingAtOnce { get; private set; }

        public void ShowInSeparateThread(BaseViewModel viewModel)
        {
            Shown.Add(viewModel);

            // The handlers are only attached here: a view counts as showing once it raises
            // OnShowRequest, not when it is passed in.
            EventHandler show = (sender, e) =>
            {
                _showing.Add(viewModel);
                // For example, if two views show before either closes, the count reaches 2, and
                // that peak stays after both close.
                MostShowingAtOnce = Math.Max(MostShowingAtOnce, _showing.Count);
            };
            // It is declared null first so the lambda can refer to itself and unsubscribe both
            // handlers once the view closes.
            EventHandler<DialogEventArgs> close = null;
            close = (sender, e) =>
            {
                _showing.Remove(viewModel);
                viewModel.OnShowRequest -= show;
                viewModel.OnCloseRequest -= close;
            };
            viewModel.OnShowRequest += show;
            viewModel.OnCloseRequest += close;
        }
    }
}
