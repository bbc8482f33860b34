/*
 * Runs the client's static ClientApi (authorization, surface and model storage, settings) end to
 * end against the shared API server replacement. The tests change shared static state such as
 * ApiUrl and the logged-in user. So each test starts from UseServer in the constructor, usually
 * followed by its own login. The tests expect the accounts and data that the server replacement
 * provides.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using GLTFEngine;
using LanreVex.CommonLibrary.UI.Models;
using LanreVex.CommonLibrary.WebAPI;
using LanreVex.CommonLibrary.WebAPI.Exceptions;
using LanreVex.CommonLibrary.WebAPI.Surface;
using Xunit;

namespace LanreVex.Tests
{
    /// <summary>
    /// Shares the one ApiServer fixture. xUnit runs the tests of one collection one at a time, so
    /// they do not race on ClientApi's static settings.
    /// </summary>
    [Collection("API server")]
    public class ClientApiTests
    {
        private readonly ApiServer _server;

        public ClientApiTests(ApiServer server)
        {
            _server = server;
            // xUnit builds a new instance for each test, so this undoes an ApiUrl that an earlier
            // test left pointing elsewhere.
            _server.UseServer();
        }

        [Fact]
        public async Task UserLogsInDownloadsTheSurfaceUploadsAModelAndLogsOut()
        {
            await ClientApi.Authorization.LoginAsync("ada@example.com", "lovelace", false);

            Surface surface = await ClientApi.SurfaceStorage.GetSelectedSurfaceAsync();
            string model = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".glb");
            // The uploaded file only has to exist; its four bytes are not a valid model.
            File.WriteAllText(model, "glTF");
            string viewPath = await ClientApi.ModelStorage.UploadModelAsync(model, "Town hall", 48.5, 2.25);
            // The upload returns a path relative to the server root. The page served there should
            // hold the model's name and its latitude as a JSON string.
            string view = new WebClient().DownloadString(new Uri(_server.Url, viewPath));
            ClientApi.Authorization.DeleteAuthorizationInfo();

            Assert.Equal(25, surface.Meshes.Length);
            Assert.Contains("\"Name\":\"Town hall\"", view);
            Assert.Contains("\"Latitude\":\"48.5\"", view);
            Assert.False(ClientApi.Authorization.IsAuthorized);
            // After DeleteAuthorizationInfo the server refuses the surface request, and the client
            // raises that as HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => ClientApi.SurfaceStorage.GetSelectedSurfaceAsync());
        }

        [Fact]
        public async Task ServerRefusalsBecomeTheirExceptions()
        {
            await Assert.ThrowsAsync<InvalidPasswordException>(() => ClientApi.Authorization.LoginAsync("ada@example.com", "wrong", false));
            await Assert.ThrowsAsync<UserNotFoundException>(() => ClientApi.Authorization.LoginAsync("nobody@example.com", "x", false));
            // Each account the server replacement knows gives its own refusal: a wrong password,
            // an unknown user, and an account expected to be marked as coming from the old site.
            await Assert.ThrowsAsync<InputCredentialsFromOldSiteException>(() => ClientApi.Authorization.LoginAsync("grace@example.com", "hopper", false));

            // Nothing is expected to listen on loopback port 9, so the connection fails and
            // surfaces as HttpRequestException. The next test's constructor restores ApiUrl.
            ClientApi.Settings.ApiUrl = new Uri("http://127.0.0.1:9/api/");
            await Assert.ThrowsAsync<HttpRequestException>(() => ClientApi.Authorization.LoginAsync("ada@example.com", "lovelace", false));
        }

        [Fact]
        public async Task SocialSignInEndsWhenTheUserHasSignedInAtTheProvider()
        {
            // The callback receives the provider page. Fetching it stands in for the user's
            // browser, and the server replacement should finish the sign-in when that page is
            // requested.
            await ClientApi.Authorization.SocialLoginAsync("Google", false, page => new WebClient().DownloadString(page));

            Assert.Equal("google.user@social.example", ClientApi.Settings.AuthorizationInfo.Email);
        }

        [Fact]
        public async Task ConfigFileSetsTheUrlsAndANewApiUrlLogsOut()
        {
            await ClientApi.Authorization.LoginAsync("ada@example.com", "lovelace", false);
            string config = Path.GetTempFileName();
            File.WriteAllText(config, $"{{ \"ApiEndpointUrl\": \"{_server.Url}api/\", \"LanreVexSiteUrl\": \"http://127.0.0.1:1/site/\" }}");

            // The first file repeats the current API URL, so the login must survive. A missing
            // file must be ignored without throwing.
            ClientApi.Settings.TryToReadConfigFromFile(config);
            ClientApi.Settings.TryToReadConfigFromFile(config + ".missing");
            bool sameUrlKeepsLogin = ClientApi.Authorization.IsAuthorized;
            File.WriteAllText(config, "{ \"ApiEndpointUrl\": \"http://127.0.0.1:1/api/\", \"LanreVexSiteUrl\": \"http://127.0.0.1:1/site/\" }");
            // A different API URL must log the user out. The last file names only the site URL, so
            // ApiUrl keeps the value set just before it.
            ClientApi.Settings.TryToReadConfigFromFile(config);
            File.WriteAllText(config, "{ \"LanreVexSiteUrl\": \"http://127.0.0.1:2/site/\" }");
            ClientApi.Settings.TryToReadConfigFromFile(config);

            Assert.True(sameUrlKeepsLogin);
            Assert.Equal(new Uri("http://127.0.0.1:2/site/"), ClientApi.Settings.LanreVexSiteUrl);
            Assert.Equal(new Uri("http://127.0.0.1:1/api/"), ClientApi.Settings.ApiUrl);
            Assert.False(ClientApi.Authorization.IsAuthorized);
            // A fresh Settings shows the built-in default API URL, which none of the reads above
            // touch.
            Assert.Equal(new Uri("https://api-advanced.mapsite.example/api/"), new Settings().ApiUrl);
        }

        [Fact]
        public async Task AuthorizationIsKeptForTheNextRunOnlyWithRememberMe()
        {
            await ClientApi.Authorization.LoginAsync("ada@example.com", "lovelace", true);
            // Reload re-reads the persisted user settings, so the new Authorization sees only what
            // the login saved, not in-memory state.
            CommonLibrary.Properties.Settings.Default.Reload();
            bool keptWithRememberMe = new CommonLibrary.WebAPI.Authorizations.Authorization().IsAuthorized;

            // This login without remember-me must also drop the authorization saved by the first
            // login.
            await ClientApi.Authorization.LoginAsync("ada@example.com", "lovelace", false);
            CommonLibrary.Properties.Settings.Default.Reload();
            bool keptWithoutRememberMe = new CommonLibrary.WebAPI.Authorizations.Authorization().IsAuthorized;

            Assert.True(keptWithRememberMe);
            Assert.False(keptWithoutRememberMe);
        }

        [Fact]
        public async Task ExportSavesByExtensionUploadsAndRefusesEmptyOrCanceledModels()
        {
            await ClientApi.Authorization.LoginAsync("ada@example.com", "lovelace", false);
            var model = new TestExportModel();
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);

            await model.SaveToFileAsync(Path.Combine(folder, "model.glb"));
            await model.SaveToFileAsync(Path.Combine(folder, "model.gltf"));
            string viewPath = await model.UploadToServerAsync("Town hall");
            // Cancels the next save as soon as its progress bar appears. The handler stays
            // attached for the empty-model save below, so that save gives EmptyModelException only
            // if the empty check comes before the progress bar is shown.
            model.ProgressBar.OnProgressBarShow += model.ProgressBar.CancelTask;
            await Assert.ThrowsAsync<OperationCanceledException>(() => model.SaveToFileAsync(Path.Combine(folder, "canceled.glb")));
            model.IsEmpty = true;
            await Assert.ThrowsAsync<CommonLibrary.Exceptions.EmptyModelException>(() => model.SaveToFileAsync(Path.Combine(folder, "empty.glb")));

            // A GLB file starts with the four ASCII bytes glTF.
            Assert.Equal("glTF", File.ReadAllText(Path.Combine(folder, "model.glb")).Substring(0, 4));
            // Saving as .gltf writes the binary buffer as model.bin beside the document.
            Assert.True(File.Exists(Path.Combine(folder, "model.bin")));
            Assert.StartsWith("view/", viewPath);
            Assert.Equal(HttpStatusCode.OK, (await new HttpClient().GetAsync(new Uri(_server.Url, viewPath))).StatusCode);
        }
    }
}
