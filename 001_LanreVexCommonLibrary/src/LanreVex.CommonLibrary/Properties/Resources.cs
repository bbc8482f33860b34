/*
 * Reads the add-in's message strings by key from the resources built into this assembly. Each
 * property asks the one shared ResourceManager for the entry whose key is the property's own name,
 * so renaming a property changes the key it looks up.
 */
using System.Resources;

namespace LanreVex.CommonLibrary.Properties
{
    /// <summary>
    /// The strings of Resources.resx.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Built once and reused by every property. Each lookup uses the current UI culture.
        /// </summary>
        private static readonly ResourceManager _resourceManager =
            new ResourceManager("LanreVex.CommonLibrary.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// A key with no entry returns null rather than throwing.
        /// </summary>
        internal static string InvalidModelNameMessage => _resourceManager.GetString(nameof(InvalidModelNameMessage));

        internal static string CheckNameAgainMessage => _resourceManager.GetString(nameof(CheckNameAgainMessage));

        internal static string WrongLatitudeMessage => _resourceManager.GetString(nameof(WrongLatitudeMessage));

        internal static string WrongLongtitudeMessage => _resourceManager.GetString(nameof(WrongLongtitudeMessage));

        internal static string SuccesssUploadingModelMessage => _resourceManager.GetString(nameof(SuccesssUploadingModelMessage));

        internal static string ExportEmptyModelErrorMessage => _resourceManager.GetString(nameof(ExportEmptyModelErrorMessage));

        internal static string FailureUploadingModelMessage => _resourceManager.GetString(nameof(FailureUploadingModelMessage));

        internal static string LoginErrorMessage => _resourceManager.GetString(nameof(LoginErrorMessage));

        internal static string InvalidPasswordErrorMessage => _resourceManager.GetString(nameof(InvalidPasswordErrorMessage));

        internal static string LanreVexCopyrightLable => _resourceManager.GetString(nameof(LanreVexCopyrightLable));
    }
}
