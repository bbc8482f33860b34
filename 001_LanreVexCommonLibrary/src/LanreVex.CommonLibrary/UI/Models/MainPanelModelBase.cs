using LanreVex.CommonLibrary.WebAPI;
using System;

namespace LanreVex.CommonLibrary.UI.Models
{
    /// <summary>
    /// The models behind the Main panel, and the login state.
    /// </summary>
    public abstract class MainPanelModelBase
    {
        /// <summary>
        /// Raised when the login state may have changed.
        /// </summary>
        public event EventHandler OnLoggedIn;

        public abstract AboutModelBase AboutModel { get; }

        public abstract LoginModelBase LoginModelBase { get; }

        public abstract GetSurfaceModelBase GetSurfaceModelBase { get; }

        public abstract ExportModelBase ExportModelBase { get; }

        /// <summary>
        /// Whether a user is logged in.
        /// </summary>
        public bool LoggedIn => ClientApi.Authorization.IsAuthorized;

        /// <summary>
        /// Brings the user's selected surface into the CAD program's document.
        /// </summary>
        public abstract void GetSurface();

        /// <summary>
        /// Tells the listeners that the login state may have changed.
        /// </summary>
        public void OnLoggedInCall()
        {
            OnLoggedIn?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Logs the user out.
        /// </summary>
        public void Logout()
        {
            ClientApi.Authorization.DeleteAuthorizationInfo();
            OnLoggedInCall();
        }

        /// <summary>
        /// Opens the site, at the user's models when logged in.
        /// </summary>
        public void OpenLanreVexSite(bool loggedIn)
        {
            Uri site = ClientApi.Settings.LanreVexSiteUrl;
            Browser.Open(loggedIn ? new Uri(site, "models") : site);
        }
    }
}
