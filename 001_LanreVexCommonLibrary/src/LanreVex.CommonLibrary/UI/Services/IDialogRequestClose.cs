using System;

namespace LanreVex.CommonLibrary.UI.Services
{
    /// <summary>
    /// Interface of provider close dialog request
    /// </summary>
    public interface IDialogRequestClose
    {
        /// <summary>
        /// On close request Event
        /// </summary>
        event EventHandler<DialogEventArgs> OnCloseRequest;
    }
}
