/*
 * Drives the add-in's Revit side against the test API server. It loads the command named in the
 * .addin manifest, builds the surface into a fresh RevitProject through MainPanelModel.GetSurface,
 * and checks what repeated or failed runs leave in the document. Each test instance installs a
 * RecordingDialogService and logs in before the test body runs, so message boxes are collected and
 * can be asserted through Messages. The tests join the "API server" collection, which keeps them
 * from running alongside other tests that change ClientApi's static settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using LanreVex.CommonLibrary.UI.Services;
using LanreVex.CommonLibrary.UI.ViewModels;
using LanreVex.CommonLibrary.UI.ViewModels.Base;
using LanreVex.CommonLibrary.UI.ViewModels.Enums;
using LanreVex.CommonLibrary.WebAPI;
using LanreVex.CommonLibrary.WebAPI.Surface;
using LanreVex.Revit.App;
using Newtonsoft.Json;
using Xunit;
using Surface = LanreVex.CommonLibrary.WebAPI.Surface.Surface;

namespace LanreVex.Tests
{
    [Collection("API server")]
    public class RevitAddInTests
    {
        private readonly ApiServer _server;
        /// <summary>
        /// Field initializers run before the constructor body, so this recorder is already the
        /// dialog service when the constructor logs in.
        /// </summary>
        private readonly RecordingDialogService _dialogs = new RecordingDialogService();

        public RevitAddInTests(ApiServer server)
        {
            _server = server;
            // This is called before logging in, because the login request goes to whichever server
            // this selects.
            _server.UseServer();
            // Wait is used because a constructor cannot await; every test starts logged in.
            ClientApi.Authorization.LoginAsync("ada@example.com", "lovelace", false).Wait();
        }

        [Fact]
        public void RevitRunsTheManifestsCommandWhichReadsTheConfigAndOpensTheMainPanel()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Reads the manifest's AddIn element to find the assembly file and the full class name
            // of the command to create.
            XElement addIn = XDocument.Load(Path.Combine(folder, "LanreVex.addin")).Root.Element("AddIn");
            // A wrong assembly path or class name in the manifest fails here, before the command
            // runs.
            var command = (IExternalCommand)Assembly.LoadFrom(Path.Combine(folder, addIn.Element("Assembly").Value))
                                                    .CreateInstance(addIn.Element("FullClassName").Value);
            string message = null;

            // Record.Exception lets the test continue after the command throws, so the checks
            // below run on the state the command reached.
            Exception stop = Record.Exception(() => command.Execute(new RevitProject().CommandData, ref message, new ElementSet()));

            // Manual mode lets the command open its own transactions.
            Assert.Equal(TransactionMode.Manual, command.GetType().GetCustomAttribute<TransactionAttribute>().Mode);
            // These two checks show that the command read its config, which set the API URL, and
            // that it replaced the recording service with the real DialogService.
            Assert.Equal(new Uri("http://127.0.0.1:5080/api/"), ClientApi.Settings.ApiUrl);
            Assert.IsType<DialogService>(BaseViewModel.DialogService);
            // WPF does not run here: the command stops when the Main panel's window is to open.
            Assert.Contains(nameof(DialogService.ShowDialog), stop.StackTrace);
        }

        [Fact]
        public void MainPanelBringsTheSurfaceIntoTheDocumentAndASecondRunReplacesIt()
        {
            // A fresh project holds only the user's block, and GetSurface fetches the sample
            // surface and builds it into the document.
            var project = new RevitProject();
            var mainPanel = new MainPanelModel(project.CommandData);

            mainPanel.GetSurface();

            Surface surface = SampleSurface();
            // No message box means no step reported a failure.
            Assert.Empty(_dialogs.Messages);
            Assert.Equal("LanreVex_View", project.Document.ActiveView.Name);
            Assert.True(project.Document.ActiveView.GetCategoryHidden(new ElementId(BuiltInCategory.OST_Levels)));
            // The user's block ends up as the only member of a group named Origin model.
            Assert.Equal(new[] { project.UserModel.Id }, project.All<Group>().Single(group => group.Name == "Origin model").GetMemberIds());
            // Point 6 of the 5 x 5 grid lies at column 6 % 5 = 1 and row 6 / 5 = 1, which is (10,
            // 10) m on the 10 m grid.
            XYZ corner = project.All<TopographySurface>().Single().GetPoints()[6];
            // The expected height is the sample's Z minus 100, the sample's altitude, so heights
            // are placed relative to the surface's Coordinate.Altitude.
            Assert.Equal((RevitProject.Feet(10), RevitProject.Feet(10), RevitProject.Feet(surface.Meshes[6].Z - 100)), (corner.X, corner.Y, corner.Z), new PointComparer());
            Assert.Equal(new[] { "Polyline_1" }, project.All<GroupType>().Select(type => type.Name).Where(name => name.StartsWith("Polyline")));
            Assert.Single(project.All<FamilyInstance>(), instance => instance.Symbol.FamilyName == "LanreVex_Buildings");
            Assert.Equal(48.8584, project.Document.ProjectInformation.LookupParameter("Latitude").AsDouble());
            Assert.Equal(2.2945, project.Document.ProjectInformation.LookupParameter("Longitude").AsDouble());
            Assert.Equal(DisplayUnitType.DUT_MILLIMETERS, project.Document.GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits);
            // The temporary folder used while building must be gone after a successful run.
            Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), "LanreVex_Temp")));

            // Model curves are counted so the second run can be shown to replace the polylines
            // rather than add to them.
            int lines = project.All<ModelCurve>().Length;
            // This is a second run on the same document: each surface element must exist once,
            // proving the earlier surface was removed.
            mainPanel.GetSurface();

            Assert.Single(project.All<TopographySurface>());
            Assert.Single(project.All<GroupType>(), type => type.Name.StartsWith("Polyline"));
            Assert.Single(project.All<Family>(), family => family.Name == "LanreVex_Buildings");
            Assert.Single(project.All<Group>(), group => group.Name == "Origin model");
            Assert.Equal(lines, project.All<ModelCurve>().Length);
            Assert.Single(project.All<FamilyInstance>(), instance => instance.Symbol.FamilyName == "LanreVex_Buildings");
        }

        [Fact]
        public async Task WithoutServerOrWithASurfaceOutsideItsMeshTheDocumentIsLeftAsItWas()
        {
            var project = new RevitProject();
            // Takes a snapshot of every element id before either run; the final check requires the
            // same set afterwards.
            var elements = new FilteredElementCollector(project.Document).ToElementIds();
            var mainPanel = new MainPanelModel(project.CommandData);
            int progressBarCloses = 0;
            // Each of the two failing runs must still close its progress bar, so the count must
            // reach 2.
            mainPanel.GetSurfaceModelBase.ProgressBar.OnProgressBarClose += () => progressBarCloses++;
            // No server is expected to answer at this address, so the first run fails at the
            // server step.
            ClientApi.Settings.ApiUrl = new Uri("http://127.0.0.1:9/api/");

            mainPanel.GetSurface();
            _server.UseServer();
            await ClientApi.Authorization.LoginAsync("ada@example.com", "lovelace", false);
            Surface surface = SampleSurface();
            // Moves the first polyline's third point to (45, 39), which lies past the 40 m edge of
            // the sample's 4 x 4 grid of 10 m cells.
            surface.Polylines[0][2] = new SurfacePoint(45, 39, 0);
            // The server's copy of the sample in its build output is overwritten so the next
            // request returns the altered surface; finally restores it even if GetSurface throws.
            string served = Path.Combine(ApiServer.RepositoryRoot, "stubs", "LanreVexApiServer", "bin", "Debug", "net10.0", "data", "sample-surface.json");
            string sample = File.ReadAllText(served);

            try
            {
                File.WriteAllText(served, JsonConvert.SerializeObject(surface));
                mainPanel.GetSurface();
            }
            finally
            {
                File.WriteAllText(served, sample);
            }

            // The messages come in run order: the first run's connection error, then the second
            // run's build failure.
            Assert.Equal(new[] { "The server does not respond or there is no Internet connection.", "The surface could not be built in the document." }, _dialogs.Messages);
            Assert.Equal(2, progressBarCloses);
            Assert.Equal(elements, new FilteredElementCollector(project.Document).ToElementIds());
            // The active view was never switched to the add-in's view, so it is still the default
            // 3D view.
            Assert.Equal("{3D}", project.Document.ActiveView.Name);
        }

        [Fact]
        public void AFailedRunLeavesTheDocumentAsItWasAndTheNextRunClearsTheEarlierSurface()
        {
            var project = new RevitProject();
            var mainPanel = new MainPanelModel(project.CommandData);
            mainPanel.GetSurface();
            // The ids from the first, successful run are kept for comparison with what later runs
            // leave.
            ElementId topography = project.All<TopographySurface>().Single().Id;
            // Afterwards the surface's polyline group is named Road, and a group of the user's own
            // holds the name Polyline_1.
            GroupType userLines = UserGroupNamed(project, "Polyline_1");
            Parameter latitude = project.Document.ProjectInformation.LookupParameter("Latitude");

            // Latitude is changed by hand so the test can see whether the failed run overwrites
            // it.
            using (var transaction = new Transaction(project.Document, "An earlier surface's latitude"))
            {
                transaction.Start();
                latitude.Set(51.5007);
                transaction.Commit();
            }

            // With the user's group holding the name Polyline_1, the asserts expect this run to
            // fail with one message and leave latitude, topography and the Road group untouched.
            mainPanel.GetSurface();

            Assert.Single(_dialogs.Messages);
            Assert.Equal(51.5007, latitude.AsDouble());
            Assert.Equal(topography, project.All<TopographySurface>().Single().Id);
            Assert.Contains(project.All<GroupType>(), type => type.Name == "Road");

            // Renaming the user's group frees the name Polyline_1, so the third run succeeds.
            using (var transaction = new Transaction(project.Document, "Rename"))
            {
                transaction.Start();
                userLines.Name = "User lines";
                transaction.Commit();
            }

            mainPanel.GetSurface();

            // A new topography id and no Road group show that the successful run cleared the
            // surface kept from the first run.
            Assert.NotEqual(topography, project.All<TopographySurface>().Single().Id);
            Assert.DoesNotContain(project.All<GroupType>(), type => type.Name == "Road");
        }

        [Theory]
        [InlineData(3, 0, false, 9)]
        [InlineData(0, 0, false, 6)]
        [InlineData(3, 12, false, 12)]
        [InlineData(3, 12, true, 3)]
        public void BuildingHeightComesFromItsHeightOrFloorsUnlessFlat(int floors, double height, bool flat, double expectedMeters)
        {
            var project = new RevitProject();
            Surface surface = SampleSurface();
            surface.Buildings[0].NumberOfFloors = floors;
            surface.Buildings[0].TotalBuildingHeight = height;
            // The buildings are draped on the terrain before the model is built.
            Surface normalized = new Normalization().GetNormalizedSurface(surface);
            var model = new GetSurfaceModel(project.CommandData, normalized, flat);
            model.ChangeUnitTypeLength(DisplayUnitType.DUT_DECIMAL_FEET);

            model.CreateBuildings();

            FamilyInstance building = project.All<FamilyInstance>().Single(instance => instance.Symbol.FamilyName == "LanreVex_Buildings");
            // The instance's geometry is expected to be one GeometryInstance holding one solid,
            // and the span of its triangulated vertex heights is the building's height.
            var solid = (Solid)((GeometryInstance)building.get_Geometry(new Options()).Single()).GetInstanceGeometry().Single();
            var heights = solid.Faces.SelectMany(face => face.Triangulate().Vertices).Select(point => point.Z).ToList();
            Assert.Equal(RevitProject.Feet(expectedMeters), heights.Max() - heights.Min(), 6);
            // The base sits at the lowest draped vertex, measured from the surface's altitude.
            Assert.Equal(RevitProject.Feet(normalized.Buildings[0].Vertices.Min(point => point.Z) - surface.Coordinate.Altitude), heights.Min(), 6);
            Assert.Equal("Building", building.LookupParameter("LanreVex Building").AsString());
        }

        [Fact]
        public void AboutAndLoginShowRevitAndItsSocialSignIns()
        {
            var mainPanel = new MainPanelViewModel(new MainPanelModel(new RevitProject().CommandData));

            mainPanel.AboutCommand.Execute(null);
            mainPanel.LogInCommand.Execute(null);

            // Shown holds the views in command order; for Revit, the login adds Autodesk to the
            // social sign-ins.
            Assert.Equal("Revit", ((AboutViewModel)_dialogs.Shown[0]).CadName);
            Assert.Equal(SocialTypes.Autodesk | SocialTypes.Google | SocialTypes.Facebook | SocialTypes.LinkedIn, ((LoginViewModel)_dialogs.Shown[1]).Socials);
        }

        /// <summary>
        /// Reads the sample from the repository's data folder, not from the build-output copy that
        /// the no-server test overwrites.
        /// </summary>
        private static Surface SampleSurface() =>
            JsonConvert.DeserializeObject<Surface>(File.ReadAllText(Path.Combine(ApiServer.RepositoryRoot, "stubs", "LanreVexApiServer", "data", "sample-surface.json")));

        /// <summary>
        /// The user renames the surface's polyline group "Road", and names a group of lines of their own as given.
        /// </summary>
        private static GroupType UserGroupNamed(RevitProject project, string name)
        {
            using (var transaction = new Transaction(project.Document, "User lines"))
            {
                transaction.Start();
                // Single throws unless exactly one group type has the given name, so callers must
                // pass an existing one.
                project.All<GroupType>().Single(type => type.Name == name).Name = "Road";
                var line = Line.CreateBound(new XYZ(0, 0, 0), new XYZ(10, 0, 0));
                var sketchPlane = SketchPlane.Create(project.Document, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero));
                // The user's own group holds one model line, 10 internal units (feet) long, on the
                // ground plane.
                Group group = project.Document.Create.NewGroup(new[] { project.Document.Create.NewModelCurve(line, sketchPlane).Id });
                group.GroupType.Name = name;
                transaction.Commit();

                return group.GroupType;
            }
        }

        private class PointComparer : System.Collections.Generic.IEqualityComparer<(double, double, double)>
        {
            public bool Equals((double, double, double) x, (double, double, double) y) =>
                Math.Abs(x.Item1 - y.Item1) < 1e-6 && Math.Abs(x.Item2 - y.Item2) < 1e-6 && Math.Abs(x.Item3 - y.Item3) < 1e-6;

            /// <summary>
            /// A constant hash means two points are never kept apart by their hash; only Equals,
            /// with its 1e-6 tolerance on each coordinate, decides.
            /// </summary>
            public int GetHashCode((double, double, double) obj) => 0;
        }
    }
}
