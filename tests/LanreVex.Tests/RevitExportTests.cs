/*
 * Exports the document that GetSurface builds to glTF files and to the server, then checks the
 * files' geometry and materials, the uploaded view, cancellation and an empty document. Each test
 * gets its own temporary folder, named with a new GUID, so saved files never mix between tests.
 * The constructor installs the recording dialog service and logs in before any export runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GLTFEngine;
using GLTFEngine.IO;
using GLTFEngine.Primitives.MeshPrimitives;
using LanreVex.CommonLibrary.Exceptions;
using LanreVex.CommonLibrary.UI.Models;
using LanreVex.CommonLibrary.WebAPI;
using LanreVex.Revit.App;
using Xunit;

namespace LanreVex.Tests
{
    [Collection("API server")]
    public class RevitExportTests
    {
        private readonly ApiServer _server;
        private readonly RecordingDialogService _dialogs = new RecordingDialogService();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "export-tests-" + Guid.NewGuid());

        public RevitExportTests(ApiServer server)
        {
            _server = server;
            _server.UseServer();
            ClientApi.Authorization.LoginAsync("ada@example.com", "lovelace", false).Wait();
            Directory.CreateDirectory(_folder);
        }

        [Fact]
        public async Task ExportSavesAndUploadsTheSurfaceAndTheUsersModelInMeters()
        {
            var project = new RevitProject();
            var mainPanel = new MainPanelModel(project.CommandData);
            mainPanel.GetSurface();
            Assert.Empty(_dialogs.Messages);
            ExportModelBase export = mainPanel.ExportModelBase;
            // The export dialog's view model is created only to read the coordinates it prefills
            // from the export model.
            var exportDialog = new CommonLibrary.UI.ViewModels.ExportViewModel(export);

            await export.SaveToFileAsync(Path.Combine(_folder, "model.glb"));
            // The .gltf form writes its buffer to model.bin beside it; both loaded documents must
            // then be equal.
            await export.SaveToFileAsync(Path.Combine(_folder, "model.gltf"));
            string viewPath = await export.UploadToServerAsync("Town");

            GltfDocument glb = Load("model.glb");
            Assert.True(glb.Equals(Load("model.gltf")));
            Assert.True(File.Exists(Path.Combine(_folder, "model.bin")));
            Assert.Equal(("48.8584", "2.2945"), (exportDialog.Latitude, exportDialog.Longitude));
            // Each mesh name ends in a space and a suffix that is cut off here; the meshes come in
            // this order: the user's block, the topography, then the building.
            Assert.Equal(new[] { "Generic Models", "Topography", "Generic Models" }, glb.Meshes.Select(mesh => mesh.Name.Substring(0, mesh.Name.LastIndexOf(' '))));
            // The user's 10 x 10 x 3 m block placed at (5, 5, 0) m; Revit's Z up is glTF's Y up.
            var block = glb.Meshes[0].Primitives.Single().MeshAttributes.Positions;
            // X spans 5 to 15 m, glTF Y is Revit Z and runs 0 to 3, and glTF Z is minus Revit Y,
            // so 5 to 15 becomes -15 to -5.
            Assert.Equal((5, 15, 0, 3, -15, -5), (block.Min(p => p.X), block.Max(p => p.X), block.Min(p => p.Y), block.Max(p => p.Y), block.Min(p => p.Z), block.Max(p => p.Z)), new Tolerance());
            var topography = glb.Meshes[1].Primitives.Single();
            // The topography keeps the 5 x 5 = 25 grid points and 2 triangles for each of the 16
            // cells, giving 32.
            Assert.Equal(25, topography.MeshAttributes.Positions.Count);
            Assert.Equal(32, topography.Triangles.Count);
            Assert.Equal(2, glb.Materials.Count);
            // Both generic models share one material, which is why there are two materials in all.
            Assert.Equal(glb.Meshes[0].Primitives[0].Material, glb.Meshes[2].Primitives[0].Material);
            // The returned view path serves JSON that carries the saved latitude.
            Assert.Contains("\"Latitude\":\"48.8584\"", await new HttpClient().GetStringAsync(new Uri(_server.Url, viewPath)));
        }

        [Fact]
        public async Task ExportRefusesAnEmptyDocumentAndStopsWhenCanceled()
        {
            var project = new RevitProject();
            ExportModelBase export = new MainPanelModel(project.CommandData).ExportModelBase;
            export.ProgressBar.OnProgressBarChanged += progressBar =>
            {
                // Cancels as soon as progress reports reading generic models, so the export stops
                // partway through.
                if (progressBar.Message.StartsWith("Reading Generic"))
                {
                    progressBar.CancelTask();
                }
            };

            await Assert.ThrowsAsync<OperationCanceledException>(() => export.SaveToFileAsync(Path.Combine(_folder, "canceled.glb")));

            var emptyProject = new RevitProject();
            using (var transaction = new Autodesk.Revit.DB.Transaction(emptyProject.Document, "Delete the user's model"))
            {
                transaction.Start();
                emptyProject.Document.Delete(emptyProject.UserModel.Id);
                transaction.Commit();
            }

            // With the user's only element deleted and no surface built, the upload is refused
            // before anything is sent.
            await Assert.ThrowsAsync<EmptyModelException>(() => new MainPanelModel(emptyProject.CommandData).ExportModelBase.UploadToServerAsync("Empty"));
            // The canceled save left no file behind.
            Assert.False(File.Exists(Path.Combine(_folder, "canceled.glb")));
        }

        private GltfDocument Load(string fileName)
        {
            var document = new GltfDocument();

            using (GltfReader reader = GltfReader.CreateGltfReader(Path.Combine(_folder, fileName)))
            {
                document.Load(reader);
            }

            return document;
        }

        private class Tolerance : System.Collections.Generic.IEqualityComparer<(float, float, float, float, float, float)>
        {
            /// <summary>
            /// Positions are floats, so each extreme may differ by less than 1e-4.
            /// </summary>
            public bool Equals((float, float, float, float, float, float) x, (float, float, float, float, float, float) y) =>
                new[] { x.Item1 - y.Item1, x.Item2 - y.Item2, x.Item3 - y.Item3, x.Item4 - y.Item4, x.Item5 - y.Item5, x.Item6 - y.Item6 }
                    .All(difference => Math.Abs(difference) < 1e-4);

            public int GetHashCode((float, float, float, float, float, float) obj) => 0;
        }
    }
}
