using System.Resources;

namespace LanreVex.Revit.App.Properties
{
    /// <summary>
    /// The strings of Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager _resourceManager =
            new ResourceManager("LanreVex.Revit.App.Properties.Resources", typeof(Resources).Assembly);

        internal static string TopographyVisibilityMessage => _resourceManager.GetString(nameof(TopographyVisibilityMessage));

        internal static string ExtrusionCreatingFailedMessage => _resourceManager.GetString(nameof(ExtrusionCreatingFailedMessage));
    }
}
