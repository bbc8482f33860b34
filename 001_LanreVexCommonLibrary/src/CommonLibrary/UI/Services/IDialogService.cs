using LanreVex.CommonLibrary.UI.ViewModels.Base;
using System;

namespace LanreVex.CommonLibrary.UI.Services
{
    public class DialogEventArgs : EventArgs
    {
        public DialogEventArgs(bool? dialogResult)
        {
            DialogResult = dialogResult;
        }

        public bool? DialogResult { get; }
    }
}
