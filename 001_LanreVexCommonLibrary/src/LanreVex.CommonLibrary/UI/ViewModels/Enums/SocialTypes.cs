using System;

namespace LanreVex.CommonLibrary.UI.ViewModels.Enums
{
    /// <summary>
    /// Social Login types
    /// </summary>
    [Flags]
    public enum SocialTypes
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Facebook
        /// </summary>
        Facebook = 1 << 0,

        /// <summary>
        /// Autodesk
        /// </summary>
        Autodesk = 1 << 1,

        /// <summary>
        /// LinkedIn
        /// </summary>
        LinkedIn = 1 << 2,

        /// <summary>
        /// Google
        /// </summary>
        Google = 1 << 3,
    }
}
