using LanreVex.CommonLibrary.WebAPI.Authorizations;
using System.Configuration;

namespace LanreVex.CommonLibrary.Properties
{
    /// <summary>
    /// User-scoped settings, kept between runs.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Whether the authorization is kept for the next runs.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RememberMe
        {
            get => (bool)this[nameof(RememberMe)];
            set => this[nameof(RememberMe)] = value;
        }

        /// <summary>
        /// The authorization of the logged in user, or null.
        /// </summary>
        [UserScopedSetting]
        public AuthorizationInfo AuthorizationInfo
        {
            get => (AuthorizationInfo)this[nameof(AuthorizationInfo)];
            set => this[nameof(AuthorizationInfo)] = value;
        }
    }
}
