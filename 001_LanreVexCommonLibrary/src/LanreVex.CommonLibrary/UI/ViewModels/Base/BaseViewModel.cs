using LanreVex.CommonLibrary.UI.Services;
using System;
using System.ComponentModel;

namespace LanreVex.CommonLibrary.UI.ViewModels.Base
{
    /// <summary>
    /// Base of the view models: property change notification and the requests to show and close the view.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged, IDialogRequestClose
    {
        /// <summary>
        /// The service that opens the view of each view model; set once when the program starts.
        /// </summary>
        public static IDialogService DialogService { get; set; }

        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the view model asks its view to close.
        /// </summary>
        public event EventHandler<DialogEventArgs> OnCloseRequest;

        /// <summary>
        /// Raised when the view model asks its view to show itself.
        /// </summary>
        public event EventHandler OnShowRequest;

        /// <summary>
        /// Notifies that the value of a property changed.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Asks the view to close with the given result.
        /// </summary>
        protected void OnCloseRequested(object sender, DialogEventArgs e)
        {
            OnCloseRequest?.Invoke(sender, e);
        }

        /// <summary>
        /// Asks the view, opened earlier by the dialog service, to show itself.
        /// </summary>
        protected void ShowWindow()
        {
            OnShowRequest?.Invoke(this, EventArgs.Empty);
        }
    }
}
