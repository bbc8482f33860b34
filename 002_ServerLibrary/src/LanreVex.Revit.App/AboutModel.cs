using LanreVex.CommonLibrary.UI.Models;

namespace LanreVex.Revit.App
{
    /// <summary>
    /// What the About dialog shows of Revit.
    /// </summary>
    internal class AboutModel : AboutModelBase
    {
        /// <summary>
        /// The name of the CAD application that the About dialog shows.
        /// </summary>
        public override string CadName => "Revit";
    }
}
