/*
 * Runs a login dialog with email and password sign-in, social sign-in and remember-me, plus links
 * to password reset, sign-up and a migration video. The password is never stored in the view
 * model. Commands receive the PasswordBox: its length is kept to enable OK and to hide the
 * placeholder label, and Login reads the text from the box when it runs. A successful login closes
 * the dialog with true and Close uses false. A failure leaves the dialog open, showing a message
 * or, for credentials from the old site, the migration panel.
 */
using LanreVex.CommonLibrary.Properties;
using LanreVex.CommonLibrary.UI.Models;
using LanreVex.CommonLibrary.UI.Services;
using LanreVex.CommonLibrary.UI.ViewModels.Base;
using LanreVex.CommonLibrary.UI.ViewModels.Enums;
using LanreVex.CommonLibrary.WebAPI;
using LanreVex.CommonLibrary.WebAPI.Exceptions;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanreVex.CommonLibrary.UI.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private readonly LoginModelBase _loginModel;
        private string _email;
        private int _passwordLength;
        private bool _isOkButtonEnabled;
        private bool _rememberMeChecked;
        private bool _migratePanelVisibility;
        private ICommand _migrateVideoCommand;

        private ICommand _invertRememberMeCommand;
        private ICommand _closeCommand;
        private ICommand _loginCommand;
        private ICommand _passwordChangedCommand;
        private ICommand _passwordLostFocusCommand;
        private ICommand _socialClickCommand;
        private ICommand _registerCommand;
        private ICommand _forgotPasswordCommand;

        public LoginViewModel(LoginModelBase loginModel)
        {
            _loginModel = loginModel;
            _email = string.Empty;

            // Socials is set only here, so SocialLoginsVisibility is fixed for the dialog's
            // lifetime and needs no change notification.
            Socials = loginModel.SocialType;
        }

        /// <summary>
        /// The command parameter is the PasswordBox itself; only its length is copied out, and that
        /// re-runs the OK check.
        /// </summary>
        public ICommand PasswordChangedCommand => _passwordChangedCommand ??
            (_passwordChangedCommand = new CommandHandler<PasswordBox>(UpdatePasswordLength));

        public ICommand PasswordLostFocusCommand => _passwordLostFocusCommand ??
            (_passwordLostFocusCommand = new CommandHandler<Label>(UpdateLabelVisibility));

        public ICommand CloseCommand => _closeCommand ??
            (_closeCommand = new CommandHandler(() => OnCloseRequested(this, new Services.DialogEventArgs(false))));

        public ICommand LoginCommand => _loginCommand ??
            (_loginCommand = new CommandHandler<PasswordBox>(async box => await Login(box)));

        /// <summary>
        /// These link commands call the model directly and use no view-model state.
        /// </summary>
        public ICommand ForgotPasswordCommand => _forgotPasswordCommand ?? (_forgotPasswordCommand = new CommandHandler(_loginModel.OpenForgotPasswordLink));

        public ICommand RegisterCommand => _registerCommand ?? (_registerCommand = new CommandHandler(_loginModel.OpenSignUpLink));

        public ICommand OpenMigrateVideoLinkCommand => _migrateVideoCommand ?? (_migrateVideoCommand = new CommandHandler(_loginModel.OpenMigrateVideoLink));

        public ICommand SocialClickCommand => _socialClickCommand ??
            (_socialClickCommand = new CommandHandler<SocialTypes>(async t => await SocialLogin(t)));

        public SocialTypes Socials { get; }

        public bool IsOkButtonEnabled
        {
            get => _isOkButtonEnabled;
            set
            {
                _isOkButtonEnabled = value;
                OnPropertyChanged(nameof(IsOkButtonEnabled));
            }
        }

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                UpdateEnableOfOkButton();
                OnPropertyChanged(nameof(Email));
            }
        }

        public int PasswordLength
        {
            get => _passwordLength;
            set
            {
                _passwordLength = value;
                UpdateEnableOfOkButton();
                OnPropertyChanged(nameof(PasswordLength));
            }
        }

        public bool MigratePanelVisibility
        {
            get => _migratePanelVisibility;
            set
            {
                _migratePanelVisibility = value;
                OnPropertyChanged(nameof(MigratePanelVisibility));
            }
        }

        public ICommand InvertRememberMeCommand => _invertRememberMeCommand ?? (_invertRememberMeCommand = new CommandHandler(() => RememberMeChecked = !RememberMeChecked));

        public bool RememberMeChecked
        {
            get => _rememberMeChecked;
            set
            {
                _rememberMeChecked = value;
                OnPropertyChanged(nameof(RememberMeChecked));
            }
        }

        public Visibility SocialLoginsVisibility => Socials == SocialTypes.None ? Visibility.Collapsed : Visibility.Visible;

        public void UpdateEnableOfOkButton()
        {
            IsOkButtonEnabled = PasswordLength > 0
                && !string.IsNullOrWhiteSpace(Email);
        }

        private void UpdateLabelVisibility(UIElement label)
        {
            // The placeholder label shows only while the password is empty. Hidden, unlike
            // Collapsed, keeps its layout space.
            label.Visibility = PasswordLength == 0 ? Visibility.Visible : Visibility.Hidden;
        }

        private void UpdatePasswordLength(PasswordBox passBox)
        {
            PasswordLength = passBox.Password.Length;
        }

        private async Task SocialLogin(SocialTypes social)
        {
            // SocialLoginAsync reports failure by returning false, which shows the generic login
            // error; true closes the dialog with a true result.
            if (!await _loginModel.SocialLoginAsync(social, RememberMeChecked))
                MessageBox.Show(Resources.LoginErrorMessage);
            else
                OnCloseRequested(this, new Services.DialogEventArgs(true));
        }

        private async Task Login(PasswordBox box)
        {
            try
            {
                // The migration panel is hidden before each attempt so a hint from an earlier try
                // does not linger. Only the old-site exception shows it again.
                MigratePanelVisibility = false;
                await _loginModel.LoginAsync(Email, box.Password, RememberMeChecked);
                // The dialog closes only if LoginAsync completes without throwing.
                OnCloseRequested(this, new Services.DialogEventArgs(true));
            }
            catch (InvalidPasswordException)
            {
                // Each exception type maps to its own outcome: a wrong password and an unknown
                // user get separate messages, and old-site credentials open the migration panel
                // instead of a message.
                MessageBox.Show(Resources.InvalidPasswordErrorMessage);
            }
            catch (UserNotFoundException)
            {
                MessageBox.Show(Resources.LoginErrorMessage);
            }
            catch (InputCredentialsFromOldSiteException)
            {
                MigratePanelVisibility = true;
            }
            catch (HttpRequestException ex)
            {
                // Network failures go through MessageMapper with the stack trace. Any other
                // exception shows its message with the stack trace as details.
                MessageMapper.ShowServerConnectionErrorMessage(ex.StackTrace);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.StackTrace);
            }
        }
    }
}
