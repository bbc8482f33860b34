/*
 * Exercises the shared view models using the test models and the recording dialog service: the
 * main panel's commands, export dialog rules, coordinate parsing, message boxes, the progress bar
 * and the login dialog. Dialogs land in _dialogs.Shown in the order the commands open them, and
 * the asserts index into that list. Tests that need the server log in themselves; the class joins
 * the "API server" collection so other tests do not change ClientApi's shared settings under it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LanreVex.CommonLibrary.Properties;
using LanreVex.CommonLibrary.UI.Models;
using LanreVex.CommonLibrary.UI.ViewModels;
using LanreVex.CommonLibrary.UI.ViewModels.Base;
using LanreVex.CommonLibrary.UI.ViewModels.Enums;
using LanreVex.CommonLibrary.WebAPI;
using Xunit;

namespace LanreVex.Tests
{
    [Collection("API server")]
    public class ViewModelTests
    {
        private readonly ApiServer _server;
        private readonly RecordingDialogService _dialogs = new RecordingDialogService();

        public ViewModelTests(ApiServer server)
        {
            _server = server;
            // Unlike the Revit tests, this constructor does not log in; each test logs in only if
            // it needs to.
            _server.UseServer();
        }

        [Fact]
        public async Task MainPanelOpensItsDialogsAndLogsOut()
        {
            await ClientApi.Authorization.LoginAsync("ada@example.com", "lovelace", false);
            var model = new TestMainPanelModel();
            var mainPanel = new MainPanelViewModel(model);
            var changed = new List<string>();
            mainPanel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // Captured before LogOutCommand runs, to compare with the state afterwards.
            bool loggedIn = mainPanel.LoggedIn;

            mainPanel.GetSurfaceCommand.Execute(null);
            mainPanel.ExportModelCommand.Execute(null);
            mainPanel.AboutCommand.Execute(null);
            mainPanel.LogInCommand.Execute(null);
            mainPanel.LogOutCommand.Execute(null);

            Assert.True(loggedIn);
            Assert.False(mainPanel.LoggedIn);
            // A single count shows that the command reached the model exactly once.
            Assert.Equal(1, model.GetSurfaceCalls);
            // The progress bar view comes first, ahead of the export, About and login dialogs that
            // the later commands open.
            Assert.Equal(new[] { typeof(ProgressBarViewModel), typeof(ExportViewModel), typeof(AboutViewModel), typeof(LoginViewModel) },
                         _dialogs.Shown.Select(viewModel => viewModel.GetType()));
            var about = (AboutViewModel)_dialogs.Shown[2];
            Assert.Equal("Test CAD", about.CadName);
            Assert.Contains(DateTime.Now.Year.ToString(), about.CopyrightLable);
            Assert.Equal(SocialTypes.Google | SocialTypes.Facebook, ((LoginViewModel)_dialogs.Shown[3]).Socials);
            // Logging out must raise a change for LogOutVisible so the panel can hide the button.
            Assert.Contains(nameof(MainPanelViewModel.LogOutVisible), changed);
        }

        [Fact]
        public async Task ExportDialogFromTheMainPanelShowsOneProgressViewAtATime()
        {
            await ClientApi.Authorization.LoginAsync("ada@example.com", "lovelace", false);
            var model = new TestMainPanelModel();
            new MainPanelViewModel(model).ExportModelCommand.Execute(null);

            // What the dialog's OK does before it uploads (its save branch needs WPF, which Mono lacks).
            for (int upload = 0; upload < 2; upload++)
            {
                BaseViewModel.DialogService.ShowInSeparateThread(new ProgressBarViewModel(model.ExportModelBase.ProgressBar, 360, 120));
                await model.ExportModelBase.UploadToServerAsync("Town hall");
            }

            Assert.Equal(1, _dialogs.MostShowingAtOnce);
        }

        [Fact]
        public void ExportDialogPrefillsCoordinatesAndEnablesOkByItsRules()
        {
            var export = new ExportViewModel(new TestExportModel());

            export.ModelName = "Town hall";
            // Tracing the steps: "Town hall" is valid, the slash makes the name invalid and shows
            // the message, saving without upload ignores the name, and a blank latitude then
            // disables OK.
            bool validName = export.IsOkButtonEnabled;
            export.ModelName = "Town/hall";
            bool invalidName = export.IsOkButtonEnabled;
            bool messageShown = export.InvalidModelNameMessageVisibility;
            export.UploadToServer = false;
            bool savingNeedsNoName = export.IsOkButtonEnabled;
            export.Latitude = " ";

            // Fresh models are used so that the edits above do not affect the prefilled values.
            Assert.Equal(("48.5", "2.25"), (new ExportViewModel(new TestExportModel()).Latitude, new ExportViewModel(new TestExportModel()).Longitude));
            Assert.Equal((true, false, true, true), (validName, invalidName, messageShown, savingNeedsNoName));
            Assert.Equal(Resources.InvalidModelNameMessage, export.InvalidModelNameMessage);
            Assert.False(export.IsOkButtonEnabled);
        }

        [Theory]
        [InlineData("90", "-180", true)]
        [InlineData("-90.5", "0", false)]
        [InlineData("0", "180.01", false)]
        [InlineData("48,5", "2", false)]
        public void CoordinatesAreCheckedInInvariantCultureWithinTheirRange(string latitude, string longitude, bool valid)
        {
            bool isValid = ExportModelBase.ValidateCoordinateForLatitude(latitude, out _) && ExportModelBase.ValidateCoordinateForLongitude(longitude, out _);

            Assert.Equal(valid, isValid);
        }

        [Fact]
        public void MessageBoxReturnsTheClickedButton()
        {
            // The answer is set before each Show, because the recording service clicks it inside
            // Show.
            _dialogs.Answer = MessageBoxButtonTypes.No;
            MessageBoxButtonTypes no = MessageBox.Show(MessageBoxButtonTypes.Yes | MessageBoxButtonTypes.No, "Open it?");
            _dialogs.Answer = MessageBoxButtonTypes.Cancel;
            MessageBoxButtonTypes cancel = MessageBox.Show("Failed", "details");

            Assert.Equal((MessageBoxButtonTypes.No, MessageBoxButtonTypes.Cancel), (no, cancel));
            // The two-argument Show displays only Ok even though Cancel was answered, and passes
            // its second argument as Details.
            Assert.Equal(MessageBoxButtonTypes.Ok, ((MessageBox)_dialogs.Shown[1]).DisplayedButtons);
            Assert.Equal("details", ((MessageBox)_dialogs.Shown[1]).Details);
        }

        [Fact]
        public void ProgressBarFollowsItsModelAndCancelsIt()
        {
            var model = new ProgressBarModelBase();
            var progressBar = new ProgressBarViewModel(model);
            var requests = new List<string>();
            progressBar.OnShowRequest += (sender, e) => requests.Add("show");
            progressBar.OnCloseRequest += (sender, e) => requests.Add("close");

            model.Show();
            model.Update("Creating buildings", 40);
            // The cancel is recorded on the model, so ThrowIfCanceled throws afterwards.
            progressBar.CancelCommand.Execute(null);

            Assert.Equal(("Creating buildings", 40d), (progressBar.CurrentProcessName, progressBar.CurrentProgressValue));
            Assert.Throws<OperationCanceledException>(() => model.ThrowIfCanceled());
            model.Close();
            // Show and close requests come from the model's Show and Close, once each.
            Assert.Equal(new[] { "show", "close" }, requests);
        }

        [Fact]
        public void LoginDialogEnablesOkAndShowsAFailedSocialLogin()
        {
            var login = new LoginViewModel(new TestMainPanelModel().LoginModelBase);
            login.Email = "ada@example.com";
            // An email alone is not enough; setting PasswordLength to 8 then enables OK.
            bool withoutPassword = login.IsOkButtonEnabled;
            login.PasswordLength = 8;
            // No server is expected to answer here, so the Google sign-in fails.
            ClientApi.Settings.ApiUrl = new Uri("http://127.0.0.1:9/api/");

            login.SocialClickCommand.Execute(SocialTypes.Google);

            // The social login reports its failure off this thread, so the test polls up to 100
            // times 50 ms, about 5 s, for the error message.
            for (int wait = 0; wait < 100 && !_dialogs.Messages.Any(); wait++)
            {
                Thread.Sleep(50);
            }

            Assert.False(withoutPassword);
            Assert.True(login.IsOkButtonEnabled);
            Assert.Equal(new[] { Resources.LoginErrorMessage }, _dialogs.Messages);
        }
    }
}
