using System;
using System.IO;
using LanreVex.CommonLibrary.WebAPI.Authorizations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LanreVex.CommonLibrary.WebAPI
{
    /// <summary>
    /// Class for managing application configuration.
    /// </summary>
    public class Settings
    {
        private Uri _apiUrl;
        private Uri _oldLanreVexSiteUrl;
        private Uri _lanreVexSiteUrl;

        /// <summary>
        /// Only this assembly creates it, through ClientApi. These addresses stay in use until a
        /// setter or the config file replaces them.
        /// </summary>
        internal Settings()
        {
            _apiUrl = new Uri("https://api-advanced.mapsite.example/api/");
            _oldLanreVexSiteUrl = new Uri("http://legacy.mapsite.example");
            _lanreVexSiteUrl = new Uri("https://advanced.mapsite.example");
        }

        /// <summary>
        /// Address of the API service.
        /// </summary>
        public Uri ApiUrl
        {
            get => _apiUrl;
            set
            {
                // Null and an equal address are ignored. A different address deletes the stored
                // authorization info first, so it is not reused against the new service.
                if(value != null && _apiUrl != value)
                {
                    ClientApi.Authorization.DeleteAuthorizationInfo();
                    _apiUrl = value;
                }
            }
        }

        /// <summary>
        /// Address of the Cad to Earth site.
        /// </summary>
        public Uri LanreVexSiteUrl
        {
            get => _lanreVexSiteUrl;
            set
            {
                if (value != null)
                    _lanreVexSiteUrl = value;
            }
        }

        /// <summary>
        /// Address of the old Cad to Earth site.
        /// </summary>
        public Uri OldLanreVexSiteUrl
        {
            get => _oldLanreVexSiteUrl;
            set
            {
                if (value != null)
                    _oldLanreVexSiteUrl = value;
            }
        }

        /// <summary>
        /// Each write saves the application settings at once, so the value survives a restart.
        /// </summary>
        internal bool RememberMe
        {
            get => Properties.Settings.Default.RememberMe;
            set
            {
                Properties.Settings.Default.RememberMe = value;
                Properties.Settings.Default.Save();
            }
        }

        internal AuthorizationInfo AuthorizationInfo
        {
            get => Properties.Settings.Default.AuthorizationInfo;
            set
            {
                Properties.Settings.Default.AuthorizationInfo = value;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Reads setting from file.
        /// </summary>
        /// <param name="filePath">Path to the settings file.</param>
        public void TryToReadConfigFromFile(string filePath)
        {
            // A missing file leaves every address unchanged. Reading a new API address from the
            // file also deletes the stored authorization info.
            if (File.Exists(filePath))
            {
                using (var r = new StreamReader(filePath))
                {
                    var json = r.ReadToEnd();
                    // Throws if the top level is not a JSON object or an address is not an
                    // absolute URI. Only the API and site addresses are read here.
                    var items = (JObject)JsonConvert.DeserializeObject(json);
                    // A key the file leaves out keeps its address: the setters ignore null.
                    ApiUrl = items.Value<string>("ApiEndpointUrl") is string apiUrl ? new Uri(apiUrl) : null;
                    LanreVexSiteUrl = items.Value<string>("LanreVexSiteUrl") is string siteUrl ? new Uri(siteUrl) : null;
                }
            }
        }
    }
}
