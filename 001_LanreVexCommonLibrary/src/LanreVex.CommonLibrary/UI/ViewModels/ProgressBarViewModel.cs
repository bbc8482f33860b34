/*
 * Drives a progress window from a ProgressBarModelBase that pushes updates through events. The
 * constructor subscribes to the model's change, show and close events, so the model decides when
 * the window appears, what it displays and when it closes, while the view only sees the bound
 * properties. A cancel command goes the other way and asks the model to stop its task. Closing
 * from either the model or the view ends in the same close request.
 */
using LanreVex.CommonLibrary.UI.Models;
using LanreVex.CommonLibrary.UI.ViewModels.Base;
using System.Windows.Input;

namespace LanreVex.CommonLibrary.UI.ViewModels
{
    public class ProgressBarViewModel : BaseViewModel
    {
        private readonly ProgressBarModelBase _progressBarModel;
        private string _currentProcessName;
        private double _currentProgressValue;
        private ICommand _closeCommand;
        private ICommand _cancelCommand;

        /// <summary>
        /// Width and height default to 360 by 120 when not given; they are plain properties read by
        /// the view.
        /// </summary>
        public ProgressBarViewModel(ProgressBarModelBase progressBarModel, double widthOfView = 360d, double heightOfView = 120d)
        {
            _progressBarModel = progressBarModel;
            _progressBarModel.OnProgressBarChanged += UpdateDataFromModel;
            _progressBarModel.OnProgressBarShow += ShowView;
            _progressBarModel.OnProgressBarClose += CloseCurrentWindow;
            _currentProgressValue = 0;
            _currentProcessName = string.Empty;
            WidthOfView = widthOfView;
            HeightOfView = heightOfView;
        }

        public double WidthOfView { get; set; }
        public double HeightOfView { get; set; }
        public string CurrentProcessName 
        { 
            get => _currentProcessName;
            set
            {
                _currentProcessName = value;
                OnPropertyChanged(nameof(CurrentProcessName));
            }
        }
        public double CurrentProgressValue 
        {
            get => _currentProgressValue;
            set
            {
                _currentProgressValue = value;
                OnPropertyChanged(nameof(CurrentProgressValue));
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    // Uses the same method that the model's close event calls, so a user close and
                    // a model close both request closing with a null result.
                    _closeCommand = new CommandHandler(CloseCurrentWindow);
                }

                return _closeCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new CommandHandler(() => _progressBarModel.CancelTask());
                }

                return _cancelCommand;
            }
        }

        public void ShowView()
        {
            ShowWindow();
        }

        public void CloseCurrentWindow()
        {
            // cose current window by invoking the close action, and passing in:
            // viewModel - the view model
            // dialogResult - true (or false) if the dialog result is to be set, otherwise null
            OnCloseRequested(this, new Services.DialogEventArgs(null));
        }

        /// <summary>
        /// Reads the model passed in by the event rather than the stored field, then assigns
        /// through the setters so each value raises PropertyChanged for its binding.
        /// </summary>
        public void UpdateDataFromModel(ProgressBarModelBase progressBarModel)
        {
            CurrentProcessName = progressBarModel.Message;
            CurrentProgressValue = progressBarModel.CurrentProgress;
        }
    }
}
