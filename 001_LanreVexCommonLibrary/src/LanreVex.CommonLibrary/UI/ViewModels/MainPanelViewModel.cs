/*
 * Backs the main panel, with commands to fetch a surface, export, log in and out, open the site or
 * the about view, and visibility that depends on login state. Login state lives in the model. The
 * view model listens to the model's OnLoggedIn event and re-announces the three properties derived
 * from it. Each command is built on first access and cached in its field.
 */
using LanreVex.CommonLibrary.UI.Models;
using LanreVex.CommonLibrary.UI.Services;
using LanreVex.CommonLibrary.UI.ViewModels.Base;
using System;
using System.Windows;
using System.Windows.Input;

namespace LanreVex.CommonLibrary.UI.ViewModels
{
    public class MainPanelViewModel : BaseViewModel
    {
        private readonly MainPanelModelBase _mainPanelModel;
        private ICommand _getSurfaceCommand;
        private ICommand _openLanreVexSiteCommand;
        private ICommand _aboutCommand;
        private ICommand _exportCommand;
        private ICommand _loginCommand;
        private ICommand _logOutCommand;
        private ICommand _closeCommand;

        public MainPanelViewModel(MainPanelModelBase mainPanelModelBase)
        {
            _mainPanelModel = mainPanelModelBase;

            // LoggedIn, LogInVisible and LogOutVisible are computed from the model, so bound views
            // refresh them only when this event fires, including after Logout.
            mainPanelModelBase.OnLoggedIn += NotifyLoginChange;
        }

        public ICommand AboutCommand
        {
            get
            {
                if (_aboutCommand is null)
                {
                    // The AboutViewModel is created once, together with the command, and the same
                    // instance is shown on every click.
                    var aboutViewModel = new AboutViewModel(_mainPanelModel.AboutModel);
                    _aboutCommand = new CommandHandler(() => DialogService.Show(aboutViewModel));
                }
                return _aboutCommand;
            }
        }

        public ICommand ExportModelCommand
        {
            get
            {
                if (_exportCommand is null)
                    _exportCommand = new CommandHandler(ExportModel);

                return _exportCommand;
            }
        }

        public ICommand GetSurfaceCommand
        {
            get
            {
                if (_getSurfaceCommand is null)
                    _getSurfaceCommand = new CommandHandler(GetSurface);

                return _getSurfaceCommand;
            }
        }

        public ICommand LogInCommand
        {
            get
            {
                if (_loginCommand is null)
                    _loginCommand = new CommandHandler(OpenLoginWindow);

                return _loginCommand;
            }
        }

        public Visibility LogInVisible => _mainPanelModel.LoggedIn ? Visibility.Collapsed : Visibility.Visible;

        public ICommand LogOutCommand
        {
            get
            {
                if (_logOutCommand is null)
                    _logOutCommand = new CommandHandler(_mainPanelModel.Logout);

                return _logOutCommand;
            }
        }

        public Visibility LogOutVisible => _mainPanelModel.LoggedIn ? Visibility.Visible : Visibility.Collapsed;

        public ICommand OpenLanreVexSiteCommand
        {
            get
            {
                if (_openLanreVexSiteCommand is null)
                    _openLanreVexSiteCommand = new CommandHandler(() => _mainPanelModel.OpenLanreVexSite(LoggedIn));

                return _openLanreVexSiteCommand;
            }
        }

        public ICommand CloseCommand => _closeCommand ??
            (_closeCommand = new CommandHandler(() => OnCloseRequested(this, new Services.DialogEventArgs(true))));

        public bool LoggedIn => _mainPanelModel.LoggedIn; 

        private void OpenLoginWindow()
        {
            // ShowDialog blocks until the login view closes. Its result is ignored, so
            // OnLoggedInCall runs after every close, whether the login succeeded or was cancelled.
            DialogService.ShowDialog(new LoginViewModel(_mainPanelModel.LoginModelBase));

            _mainPanelModel.OnLoggedInCall();
        }

        private void GetSurface()
        {
            // The progress view is opened on its own thread before GetSurface runs on this one.
            DialogService.ShowInSeparateThread(new ProgressBarViewModel(_mainPanelModel.GetSurfaceModelBase.ProgressBar, 360, 120));
            _mainPanelModel.GetSurface();
        }

        private void ExportModel()
        {
            // A new ExportViewModel is made on each click, so every export starts from the saved
            // coordinates, in upload mode, with no name.
            var export = new ExportViewModel(_mainPanelModel.ExportModelBase);
            DialogService.ShowDialog(export);
        }

        private void NotifyLoginChange(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(LoggedIn));
            OnPropertyChanged(nameof(LogInVisible));
            OnPropertyChanged(nameof(LogOutVisible));
        }
    }
}
