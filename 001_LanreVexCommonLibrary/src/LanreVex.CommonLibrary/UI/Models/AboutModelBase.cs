using LanreVex.CommonLibrary.WebAPI;
using System;

namespace LanreVex.CommonLibrary.UI.Models
{
    /// <summary>
    /// What the About dialog shows of the CAD program and the company.
    /// </summary>
    public abstract class AboutModelBase
    {
        /// <summary>
        /// Name of the CAD program.
        /// </summary>
        public abstract string CadName { get; }

        /// <summary>
        /// Text the CAD program adds to the dialog, if any.
        /// </summary>
        public virtual string AdditionalText => null;

        /// <summary>
        /// Opens the company's site.
        /// </summary>
        public void OpenCompanySite()
        {
            Browser.Open(ClientApi.Settings.LanreVexSiteUrl);
        }

        /// <summary>
        /// Opens the privacy and legal notices.
        /// </summary>
        public void OpenPrivacyAndLegalNotices()
        {
            Browser.Open(new Uri(ClientApi.Settings.LanreVexSiteUrl, "privacy"));
        }
    }
}
