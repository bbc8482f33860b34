using LanreVex.CommonLibrary.UI.Services;
using LanreVex.CommonLibrary.UI.ViewModels;
using System.Windows;

namespace LanreVex.CommonLibrary.UI.Views
{
    /// <summary>
    /// The Login dialog. The password never goes into a binding: the password box is handed to the commands.
    /// </summary>
    public partial class LoginView : Window, IDialog
    {
        public LoginView()
        {
            InitializeComponent();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = (LoginViewModel)DataContext;
            viewModel.PasswordChangedCommand.Execute(PasswordBox);
            viewModel.PasswordLostFocusCommand.Execute(PasswordPlaceholder);
        }

        private void OnPasswordLostFocus(object sender, RoutedEventArgs e)
        {
            ((LoginViewModel)DataContext).PasswordLostFocusCommand.Execute(PasswordPlaceholder);
        }
    }
}
