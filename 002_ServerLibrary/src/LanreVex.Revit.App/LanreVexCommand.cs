using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanreVex.CommonLibrary.UI.Services;
using LanreVex.CommonLibrary.UI.ViewModels;
using LanreVex.CommonLibrary.UI.ViewModels.Base;
using LanreVex.CommonLibrary.WebAPI;
using System.IO;

namespace LanreVex.Revit.App
{
    /// <summary>
    /// The command Revit runs (registered by LanreVex.addin): it reads the add-in's config file and opens the Main panel.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class LanreVexCommand : IExternalCommand
    {
        /// <summary>
        /// The add-in's config file, beside its assembly: ApiEndpointUrl and LanreVexSiteUrl.
        /// </summary>
        internal const string ConfigFileName = "LanreVexConfig.json";

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            string folder = Path.GetDirectoryName(typeof(LanreVexCommand).Assembly.Location);
            ClientApi.Settings.TryToReadConfigFromFile(Path.Combine(folder, ConfigFileName));

            BaseViewModel.DialogService = new DialogService();
            BaseViewModel.DialogService.ShowDialog(new MainPanelViewModel(new MainPanelModel(commandData)));

            return Result.Succeeded;
        }
    }
}
