/*
 * View model for a modal message dialog with a title, optional details and a set of buttons given
 * as flags. The static Show overloads build one, block on DialogService.ShowDialog, then return
 * the Result stored by the button click. Overloads without buttons use Ok, and those without
 * details pass null.
 */
using LanreVex.CommonLibrary.UI.Services;
using LanreVex.CommonLibrary.UI.ViewModels.Base;
using LanreVex.CommonLibrary.UI.ViewModels.Enums;
using System;
using System.Windows;
using System.Windows.Input;

namespace LanreVex.CommonLibrary.UI.ViewModels
{
    public class MessageBox : BaseViewModel
    {
        ICommand _buttonClickCommand;

        public MessageBox(MessageBoxButtonTypes messageBoxButtons, string title)
        {
            DisplayedButtons = messageBoxButtons;
            Title = title;
        }

        public MessageBox(MessageBoxButtonTypes messageBoxButtons, string title, string details)
        {
            DisplayedButtons = messageBoxButtons;
            Title = title;
            Details = details;
        }

        public Action CloseRequest { get; set; }

        public string Details { get; }
        public string Title { get; }

        /// <summary>
        /// Null or blank details collapse the details area.
        /// </summary>
        public Visibility IsDetailsVisible => string.IsNullOrWhiteSpace(Details) ? Visibility.Collapsed : Visibility.Visible;

        public MessageBoxButtonTypes DisplayedButtons { get; }
        public ICommand ButtonClickCommand => _buttonClickCommand ?? (_buttonClickCommand = new CommandHandler<MessageBoxButtonTypes>(OnButtonClick));

        public MessageBoxButtonTypes Result { get; private set; }

        public static MessageBoxButtonTypes Show(MessageBoxButtonTypes messageBoxButtonType, string title, string details)
        {
            var messageBox = new MessageBox(messageBoxButtonType, title, details);
            DialogService.ShowDialog(messageBox);

            // If the view closes without a button click, Result keeps the enum's default value.
            return messageBox.Result;
        }

        public static MessageBoxButtonTypes Show(MessageBoxButtonTypes messageBoxButtonType, string title)
            => Show(messageBoxButtonType, title, null);

        public static MessageBoxButtonTypes Show(string title) => Show(MessageBoxButtonTypes.Ok, title, null);
        public static MessageBoxButtonTypes Show(string title, string details) => Show(MessageBoxButtonTypes.Ok, title, details);

        private void OnButtonClick(MessageBoxButtonTypes clickedButton)
        {
            // Flags are tested in the order Yes, No, Ok, so a parameter that carries several gets
            // the first match. For example, Yes|No gives Yes, and a value with none of the three
            // gives Cancel.
            if (clickedButton.HasFlag(MessageBoxButtonTypes.Yes))
                Result = MessageBoxButtonTypes.Yes;
            else if (clickedButton.HasFlag(MessageBoxButtonTypes.No))
                Result = MessageBoxButtonTypes.No;
            else if (clickedButton.HasFlag(MessageBoxButtonTypes.Ok))
                Result = MessageBoxButtonTypes.Ok;
            else
                Result = MessageBoxButtonTypes.Cancel;

            // The close request carries true whichever button was clicked; callers read Result to
            // tell the buttons apart.
            OnCloseRequested(this, new DialogEventArgs(true));
        }
    }
}
