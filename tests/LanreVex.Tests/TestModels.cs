/*
 * Supplies in-memory models for the view model tests. The export model returns a glTF document
 * with one grey triangle unless IsEmpty is set. The main panel model's parts report a fixed CAD
 * name and social sign-ins and only count GetSurface calls. MainPanelModelBase's GetSurface and
 * its GetSurfaceModelBase lead to the same counting instance, so calls made through either appear
 * in GetSurfaceCalls.
 */
using GLTFEngine;
using GLTFEngine.Primitives.MaterialPrimitives;
using GLTFEngine.Primitives.MeshPrimitives;
using LanreVex.CommonLibrary.UI.Models;
using LanreVex.CommonLibrary.UI.ViewModels.Enums;

namespace LanreVex.Tests
{
    /// <summary>
    /// The CAD program's part of the models, as a test gives it: one triangle, or none.
    /// </summary>
    internal class TestExportModel : ExportModelBase
    {
        public TestExportModel()
            : base(new ProgressBarModelBase())
        {
        }

        public bool IsEmpty { get; set; }

        /// <summary>
        /// These fixed coordinates are what ExportViewModel prefills as 48.5 and 2.25.
        /// </summary>
        public override (double latitude, double longitude) GetSavedSurfaceCoordinates() => (48.5, 2.25);

        protected override GltfDocument GetModel()
        {
            var document = new GltfDocument();

            // With IsEmpty set, the document has no meshes and no materials.
            if (!IsEmpty)
            {
                document.Materials.Add(Material.CreateBuilder().SetBaseColor(new Color(0.5, 0.5, 0.5, 1)));
                var mesh = new Mesh();
                mesh.AddPrimitive(0);
                // The triangle is made of three unit points in the XY plane, with indices 0, 1 and
                // 2.
                mesh.Primitives[0].MeshAttributes.Positions.AddRange(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) });
                mesh.Primitives[0].Triangles.Add(new Triangle(0, 1, 2));
                document.Meshes.Add(mesh);
            }

            return document;
        }
    }

    internal class TestMainPanelModel : MainPanelModelBase
    {
        private readonly TestGetSurfaceModel _getSurfaceModel = new TestGetSurfaceModel();

        public int GetSurfaceCalls => _getSurfaceModel.Calls;

        public override AboutModelBase AboutModel { get; } = new TestAboutModel();

        public override LoginModelBase LoginModelBase { get; } = new TestLoginModel();

        public override GetSurfaceModelBase GetSurfaceModelBase => _getSurfaceModel;

        public override ExportModelBase ExportModelBase { get; } = new TestExportModel();

        public override void GetSurface() => _getSurfaceModel.GetSurface();

        private class TestGetSurfaceModel : GetSurfaceModelBase
        {
            public TestGetSurfaceModel()
                : base(new ProgressBarModelBase())
            {
            }

            public int Calls { get; private set; }

            /// <summary>
            /// It only counts the call; no surface is fetched.
            /// </summary>
            public override void GetSurface() => Calls++;
        }

        private class TestAboutModel : AboutModelBase
        {
            /// <summary>
            /// This name is what the About dialog is expected to show.
            /// </summary>
            public override string CadName => "Test CAD";
        }

        private class TestLoginModel : LoginModelBase
        {
            /// <summary>
            /// The login dialog exposes these two social sign-ins.
            /// </summary>
            public override SocialTypes SocialType => SocialTypes.Google | SocialTypes.Facebook;
        }
    }
}
