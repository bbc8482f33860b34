using System;
using System.Threading;

namespace LanreVex.CommonLibrary.UI.Models
{
    /// <summary>
    /// The progress of a long task: its message and value, shown by the progress bar, and its cancel.
    /// </summary>
    public class ProgressBarModelBase
    {
        private CancellationTokenSource _cancellation = new CancellationTokenSource();

        /// <summary>
        /// Raised when the message or the value changes.
        /// </summary>
        public event Action<ProgressBarModelBase> OnProgressBarChanged;

        /// <summary>
        /// Raised when the progress bar is to be shown.
        /// </summary>
        public event Action OnProgressBarShow;

        /// <summary>
        /// Raised when the progress bar is to be closed.
        /// </summary>
        public event Action OnProgressBarClose;

        /// <summary>
        /// What the task is doing.
        /// </summary>
        public string Message { get; private set; } = string.Empty;

        /// <summary>
        /// Progress of the task, from 0 to 100.
        /// </summary>
        public double CurrentProgress { get; private set; }

        /// <summary>
        /// Starts a task: its cancel is reset and the progress bar shown.
        /// </summary>
        public void Show()
        {
            _cancellation = new CancellationTokenSource();
            Update(string.Empty, 0);
            OnProgressBarShow?.Invoke();
        }

        /// <summary>
        /// Sets the message and the value of the progress.
        /// </summary>
        public void Update(string message, double progress)
        {
            Message = message;
            CurrentProgress = progress;
            OnProgressBarChanged?.Invoke(this);
        }

        /// <summary>
        /// Asks the task to stop.
        /// </summary>
        public void CancelTask()
        {
            _cancellation.Cancel();
        }

        /// <summary>
        /// Stops the task with <see cref="OperationCanceledException"/> when the user canceled it.
        /// </summary>
        public void ThrowIfCanceled()
        {
            _cancellation.Token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Closes the progress bar.
        /// </summary>
        public void Close()
        {
            OnProgressBarClose?.Invoke();
        }
    }
}
