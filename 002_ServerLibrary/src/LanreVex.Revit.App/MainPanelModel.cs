using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanreVex.CommonLibrary.UI.Models;
using LanreVex.CommonLibrary.UI.ViewModels;
using LanreVex.CommonLibrary.WebAPI;
using LanreVex.CommonLibrary.WebAPI.Surface;
using System;
using System.Net.Http;
using Surface = LanreVex.CommonLibrary.WebAPI.Surface.Surface;

namespace LanreVex.Revit.App
{
    /// <summary>
    /// The models behind the Main panel in Revit: the surface is downloaded, normalized and built in the open document.
    /// </summary>
    internal class MainPanelModel : MainPanelModelBase
    {
        private readonly ExternalCommandData _revit;
        private readonly ProgressBarModelBase _progressBar = new ProgressBarModelBase();
        private GetSurfaceModel _getSurfaceModel;

        public MainPanelModel(ExternalCommandData revit)
        {
            _revit = revit;
            _getSurfaceModel = new GetSurfaceModel(revit, null, false, _progressBar);
            ExportModelBase = new ExportModel(revit, new ProgressBarModelBase());
        }

        public override AboutModelBase AboutModel { get; } = new AboutModel();

        public override LoginModelBase LoginModelBase { get; } = new LoginModel();

        public override GetSurfaceModelBase GetSurfaceModelBase => _getSurfaceModel;

        public override ExportModelBase ExportModelBase { get; }

        /// <summary>
        /// Brings the user's selected surface into the document, in place of the previous one; on a failure the
        /// document is left as it was.
        /// </summary>
        public override void GetSurface()
        {
            _progressBar.Show();
            _progressBar.Update("Downloading the surface", 0);
            Surface surface;

            try
            {
                surface = new Normalization().GetNormalizedSurface(ClientApi.SurfaceStorage.GetSelectedSurfaceAsync().GetAwaiter().GetResult());
            }
            catch (HttpRequestException ex)
            {
                _progressBar.Close();
                MessageMapper.ShowServerConnectionErrorMessage(ex.Message);
                return;
            }
            catch (Exception ex)
            {
                _progressBar.Close();
                MessageBox.Show("The surface could not be built in the document.", ex.Message);
                return;
            }

            GetSurfaceModel model = _getSurfaceModel = new GetSurfaceModel(_revit, surface, false, _progressBar);
            bool isSceneCleared = false;
            Exception failure = null;

            // On a failure the group is rolled back, the cleared elements with it: they stay listed for the next run.
            using (var transactionGroup = new TransactionGroup(_revit.Application.ActiveUIDocument.Document, "Get LanreVex surface"))
            {
                transactionGroup.Start();

                try
                {
                    _progressBar.Update("Preparing the view", 10);
                    model.CreateView3D();
                    model.GroupUserModel();
                    model.ClearScene();
                    isSceneCleared = true;
                    model.ChangeUnitTypeLength(DisplayUnitType.DUT_DECIMAL_FEET);

                    _progressBar.Update("Creating the topography", 30);
                    model.GetSurface();

                    _progressBar.Update("Creating the polylines", 60);
                    model.CreatePolylines();

                    if (surface.Buildings?.Length > 0)
                    {
                        _progressBar.Update("Creating the buildings", 80);
                        model.CreateBuildings();
                    }

                    model.RestoreOriginUnitTypeLength();
                    transactionGroup.Assimilate();
                }
                catch (Exception ex)
                {
                    transactionGroup.RollBack();

                    if (isSceneCleared)
                    {
                        model.RestoreOutdatedElements();
                    }

                    failure = ex;
                }
                finally
                {
                    model.DeleteTempFolder();
                    _progressBar.Close();
                }
            }

            if (failure != null)
            {
                MessageBox.Show("The surface could not be built in the document.", failure.Message);
            }
        }
    }
}
