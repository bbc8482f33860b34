using LanreVex.CommonLibrary.UI.ViewModels.Enums;
using LanreVex.CommonLibrary.WebAPI;
using System;
using System.Threading.Tasks;

namespace LanreVex.CommonLibrary.UI.Models
{
    /// <summary>
    /// Logs the user in, with e-mail and password or a social sign-in, and opens the site's account links.
    /// </summary>
    public abstract class LoginModelBase
    {
        /// <summary>
        /// The social sign-in types offered in the CAD program.
        /// </summary>
        public abstract SocialTypes SocialType { get; }

        /// <summary>
        /// Logs in with e-mail and password.
        /// </summary>
        public Task LoginAsync(string email, string password, bool rememberMe)
        {
            return ClientApi.Authorization.LoginAsync(email, password, rememberMe);
        }

        /// <summary>
        /// Logs in through the social sign-in provider, in the user's browser.
        /// </summary>
        /// <returns><c>true</c> if the user is logged in.</returns>
        public async Task<bool> SocialLoginAsync(SocialTypes social, bool rememberMe)
        {
            try
            {
                await ClientApi.Authorization.SocialLoginAsync(social.ToString(), rememberMe, Browser.Open);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the site's page to reset the password.
        /// </summary>
        public void OpenForgotPasswordLink()
        {
            Browser.Open(new Uri(ClientApi.Settings.LanreVexSiteUrl, "forgot-password"));
        }

        /// <summary>
        /// Opens the site's page to register.
        /// </summary>
        public void OpenSignUpLink()
        {
            Browser.Open(new Uri(ClientApi.Settings.LanreVexSiteUrl, "register"));
        }

        /// <summary>
        /// Opens the video that shows how to move an account from the old site.
        /// </summary>
        public void OpenMigrateVideoLink()
        {
            Browser.Open(new Uri(ClientApi.Settings.LanreVexSiteUrl, "migrate-video"));
        }
    }
}
