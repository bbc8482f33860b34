using LanreVex.CommonLibrary.UI.Services;
using LanreVex.CommonLibrary.UI.ViewModels;
using LanreVex.CommonLibrary.UI.ViewModels.Base;
using LanreVex.CommonLibrary.UI.ViewModels.Enums;
using System.Collections.Generic;
using System.Linq;

namespace LanreVex.Tests
{
    /// <summary>
    /// Records the view models the code asks to show; a message box is answered with <see cref="Answer"/>.
    /// </summary>
    public class RecordingDialogService : IDialogService
    {
        public RecordingDialogService()
        {
            BaseViewModel.DialogService = this;
        }

        public List<BaseViewModel> Shown { get; } = new List<BaseViewModel>();

        public MessageBoxButtonTypes Answer { get; set; } = MessageBoxButtonTypes.Ok;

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
                messageBox.ButtonClickCommand.Execute(Answer);
            }

            return true;
        }

        public void ShowInSeparateThread(BaseViewModel viewModel)
        {
            Shown.Add(viewModel);
        }
    }
}
