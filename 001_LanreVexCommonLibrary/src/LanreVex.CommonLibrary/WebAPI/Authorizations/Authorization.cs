using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace LanreVex.CommonLibrary.WebAPI.Authorizations
{
    /// <summary>
    /// Logs the user in and out of the API service.
    /// </summary>
    public class Authorization
    {
        private static readonly TimeSpan _socialLoginTimeout = TimeSpan.FromMinutes(2);
        private static readonly TimeSpan _socialLoginPollInterval = TimeSpan.FromMilliseconds(500);

        internal Authorization()
        {
            // An authorization saved without "remember me" lasts one run only.
            if (!ClientApi.Settings.RememberMe)
            {
                DeleteAuthorizationInfo();
            }
        }

        /// <summary>
        /// Whether a user is logged in.
        /// </summary>
        public bool IsAuthorized => ClientApi.Settings.AuthorizationInfo != null;

        /// <summary>
        /// Logs in with e-mail and password, and saves the authorization.
        /// </summary>
        /// <param name="email">E-mail of the user.</param>
        /// <param name="password">Password of the user.</param>
        /// <param name="rememberMe">Whether the authorization is kept for the next runs.</param>
        public async Task LoginAsync(string email, string password, bool rememberMe)
        {
            var credentials = new JObject { ["Email"] = email, ["Password"] = password };
            var content = new StringContent(credentials.ToString(), System.Text.Encoding.UTF8, "application/json");

            Save(await ApiConnection.SendAsync<AuthorizationInfo>(HttpMethod.Post, "auth/login", content).ConfigureAwait(false), rememberMe);
        }

        /// <summary>
        /// Logs in through a social sign-in provider: the service opens a sign-in session, its page is
        /// opened for the user, and the service is asked for the authorization until the user has signed in there.
        /// </summary>
        /// <param name="provider">Name of the provider (Facebook, Google, ...).</param>
        /// <param name="rememberMe">Whether the authorization is kept for the next runs.</param>
        /// <param name="openSignInPage">Opens the sign-in page for the user.</param>
        /// <exception cref="TimeoutException">The user did not sign in in time.</exception>
        public async Task SocialLoginAsync(string provider, bool rememberMe, Action<Uri> openSignInPage)
        {
            JObject session = await ApiConnection.SendAsync<JObject>(HttpMethod.Post, $"auth/social/{Uri.EscapeDataString(provider)}").ConfigureAwait(false);
            openSignInPage(new Uri(session["SignInUrl"].Value<string>()));

            DateTime deadline = DateTime.UtcNow + _socialLoginTimeout;

            while (DateTime.UtcNow < deadline)
            {
                var info = await ApiConnection.SendAsync<AuthorizationInfo>(HttpMethod.Get, $"auth/social/sessions/{session["Session"]}").ConfigureAwait(false);

                if (info?.AccessToken != null)
                {
                    Save(info, rememberMe);
                    return;
                }

                await Task.Delay(_socialLoginPollInterval).ConfigureAwait(false);
            }

            throw new TimeoutException("The social sign-in was not completed in time.");
        }

        /// <summary>
        /// Logs out: the saved authorization is deleted.
        /// </summary>
        public void DeleteAuthorizationInfo()
        {
            ClientApi.Settings.AuthorizationInfo = null;
        }

        private static void Save(AuthorizationInfo info, bool rememberMe)
        {
            ClientApi.Settings.RememberMe = rememberMe;
            ClientApi.Settings.AuthorizationInfo = info;
        }
    }
}
