/*
 * Builds a terrain scene in the active Revit project from a Surface: GetSurface turns mesh points
 * into a topography surface, CreatePolylines draws each polyline as grouped model lines, and
 * CreateBuildings extrudes building footprints in a temporary family document that is saved,
 * loaded and placed at the origin. Input coordinates are meters, with Z shifted down by the
 * surface's altitude, and are converted into the current length display unit, which
 * ChangeUnitTypeLength switches and RestoreOriginUnitTypeLength resets. Ids of created elements go
 * into a static list shared by all instances; ClearScene deletes them, and RestoreOutdatedElements
 * can put back the snapshot that ClearScene takes. Latitude, longitude and a building marker are
 * stored as shared parameters through a file in a temp folder, which DeleteTempFolder removes.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using LanreVex.CommonLibrary.UI.Models;
using LanreVex.CommonLibrary.UI.ViewModels;
using LanreVex.CommonLibrary.WebAPI.Surface;
using LanreVex.Revit.App.Handlers;
using LanreVex.Revit.App.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ArgumentException = Autodesk.Revit.Exceptions.ArgumentException;
using Surface = LanreVex.CommonLibrary.WebAPI.Surface.Surface;

namespace LanreVex.Revit.App
{
    /// <summary>
    /// Most public steps open and commit their own transaction, so each step is a separate change
    /// in the document's undo history.
    /// </summary>
    internal class GetSurfaceModel : GetSurfaceModelBase
    {
        #region Fields

        /// <summary>
        /// Target unit of every meter conversion. It starts as the document's unit and changes only
        /// in ChangeUnitTypeLength, so the same meter value converts to different numbers before
        /// and after a unit switch.
        /// </summary>
        private DisplayUnitType _currentDisplayUnitType;

        /// <summary>
        /// Length display unit the document had when this object was built.
        /// RestoreOriginUnitTypeLength sets the document back to it.
        /// </summary>
        private readonly DisplayUnitType _originDisplayUnitType;

        #endregion Fields

        #region Constructors

        public GetSurfaceModel(ExternalCommandData revit, Surface surface, bool shouldBuildingsBeFlat, ProgressBarModelBase progressBar = null) : base(progressBar)
        {
            Revit = revit;
            // CurrentRevitDocument is reached through Revit, so this line must come after Revit is
            // assigned.
            _originDisplayUnitType = CurrentRevitDocument.GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits;
            _currentDisplayUnitType = _originDisplayUnitType;
            Surface = surface;
            ShouldBuildingsBeFlat = shouldBuildingsBeFlat;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// When true, CreateBuildings extrudes every footprint 3 meters and ignores each building's
        /// own height.
        /// </summary>
        private bool ShouldBuildingsBeFlat { get; }

        private Surface Surface { get; }

        private ExternalCommandData Revit { get; }

        /// <summary>
        /// This is read again on each access, so it follows whichever document is active at call
        /// time.
        /// </summary>
        private Document CurrentRevitDocument => Revit.Application.ActiveUIDocument.Document;

        /// <summary>
        /// Copy of OutdatedElements taken at the start of ClearScene. It stays null until
        /// ClearScene runs on this instance.
        /// </summary>
        private List<ElementId> OutdatedElementsBackup { get; set; }

        /// <summary>
        /// Static, so ids collected by one instance stay visible to later instances, and a later
        /// ClearScene can delete elements made in an earlier run. It holds topography ids, polyline
        /// group type ids and the buildings family id.
        /// </summary>
        private static List<ElementId> OutdatedElements { get; } = new List<ElementId>();

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates a realistic isometric 3D view, hides levels in it and makes it the active view.
        /// It does nothing if a 3D view with that name already exists, so repeated calls never
        /// create a second view under the same name.
        /// </summary>
        public void CreateView3D()
        {
            // If the view has already been created, return
            if (IsElementExistInCurrentDocument(typeof(View3D), "LanreVex_View"))
            {
                return;
            }

            View3D view3D;
            using (Transaction transaction = new Transaction(CurrentRevitDocument, "Create LanreVex_View"))
            {
                transaction.Start();

                FilteredElementCollector collector = new FilteredElementCollector(CurrentRevitDocument);
                // Uses the first view family type of the three-dimensional family; the new view is
                // created from its id.
                ViewFamilyType viewFamilyType = collector.OfClass(typeof(ViewFamilyType)).OfType<ViewFamilyType>().FirstOrDefault(x => x.ViewFamily == ViewFamily.ThreeDimensional);

                view3D = View3D.CreateIsometric(CurrentRevitDocument, viewFamilyType.Id);
                view3D.DisplayStyle = DisplayStyle.Realistic;
                view3D.Name = "LanreVex_View";

                transaction.Commit();
            }

            // Runs in its own transaction after the creation has committed. The level category is
            // hidden only if the view allows visibility control for it.
            HideCategoryInView(view3D, BuiltInCategory.OST_Levels);

            // The active view changes only after both transactions have closed.
            Revit.Application.ActiveUIDocument.ActiveView = view3D;
        }

        /// <summary>
        /// Creates one topography surface from all mesh points and writes the surface's latitude
        /// and longitude onto the project information in the same transaction. It then records the
        /// surface id for ClearScene.
        /// </summary>
        public override void GetSurface()
        {
            TopographySurface topographySurface = null;
            using (Transaction transaction = new Transaction(CurrentRevitDocument, "Create TopographySurface"))
            {
                transaction.Start();

                List<XYZ> pts = new List<XYZ>();
                foreach (SurfacePoint point in Surface.Meshes)
                {
                    // Subtracting the altitude makes the reference altitude elevation zero. For
                    // example, Z 152 m with altitude 150 m gives 2 m, which is then converted to
                    // the display unit.
                    pts.Add(new XYZ(ConvertMetersInDisplayUnitType(point.X), ConvertMetersInDisplayUnitType(point.Y), ConvertMetersInDisplayUnitType(point.Z - Surface.Coordinate.Altitude)));
                }

                topographySurface = TopographySurface.Create(CurrentRevitDocument, pts);

                // Set project parameters Lon and Lat for topographySurface
                SetProjectParametersLonAndLat(CurrentRevitDocument.ProjectInformation, 1);

                transaction.Commit();
            }

            if (topographySurface != null)
            {
                // Only the topography id is tracked; the project information element is not.
                OutdatedElements.Add(topographySurface.Id);

                // Show message in case of topographySurface category visibility is OFF
                if (CurrentRevitDocument.ActiveView.GetCategoryHidden(topographySurface.Category.Id))
                {
                    MessageBox.Show(Resources.TopographyVisibilityMessage);
                }
            }

        }

        /// <summary>
        /// Turns each polyline in Surface.Polylines into straight model curves, one transaction per
        /// segment. The curves of one polyline then go into a group whose type is named after the
        /// polyline's position. Nothing happens when Polylines is null or empty.
        /// </summary>
        internal void CreatePolylines()
        {
            if (Surface.Polylines?.Length > 0)
            {
                // Counts every polyline, including ones that produce no lines, so names follow the
                // position in Surface.Polylines. The third polyline gives Polyline_3 even if the
                // second produced no group.
                int numberOfPolyline = 1;
                foreach (SurfacePoint[] polyline in Surface.Polylines)
                {
                    XYZ[] xyzPolylineArray = new XYZ[polyline.Length];
                    List<ElementId> elementsInGroup = new List<ElementId>();
                    for (int i = 0; i < polyline.Length; i++)
                    {
                        xyzPolylineArray[i] = new XYZ(ConvertMetersInDisplayUnitType(polyline[i].X), ConvertMetersInDisplayUnitType(polyline[i].Y), ConvertMetersInDisplayUnitType(polyline[i].Z - Surface.Coordinate.Altitude));
                    }

                    // Joins consecutive points: n points give at most n-1 segments, and a polyline
                    // of one point gives none.
                    for (int i = 0; i < xyzPolylineArray.Length - 1; i++)
                    {
                        // A normalized polyline repeats the points where it meets the mesh's edges: Revit refuses lines that short.
                        Line line = xyzPolylineArray[i].DistanceTo(xyzPolylineArray[i + 1]) > Revit.Application.Application.ShortCurveTolerance
                            ? Line.CreateBound(xyzPolylineArray[i], xyzPolylineArray[i + 1])
                            : null;

                        if (line != null)
                        {
                            // CreatePlane commits its own transaction before the curve's
                            // transaction starts.
                            SketchPlane sketchPlane = CreatePlane(line);

                            using (Transaction transaction = new Transaction(CurrentRevitDocument, "Create polylines"))
                            {
                                // The failure preprocessor is attached before Start, so failures
                                // raised when this transaction commits go through it. Failure
                                // messages are cleared if it rolls back.
                                FailureHandlingOptions failureHandlingOptions = transaction.GetFailureHandlingOptions();
                                PreProcessorFailureHandler failureProcessor = new PreProcessorFailureHandler();
                                failureHandlingOptions.SetFailuresPreprocessor(failureProcessor);
                                failureHandlingOptions.SetClearAfterRollback(true);
                                transaction.SetFailureHandlingOptions(failureHandlingOptions);

                                transaction.Start();

                                ModelCurve modelCurve = CurrentRevitDocument.Create.NewModelCurve(line, sketchPlane);
                                elementsInGroup.Add(modelCurve.Id);

                                transaction.Commit();
                            }
                        }
                    }

                    // If every segment of a polyline was too short, no group is created, because
                    // there are no elements to group.
                    if (elementsInGroup.Count > 0)
                    {
                        using (Transaction transaction = new Transaction(CurrentRevitDocument, "Create group"))
                        {
                            transaction.Start();

                            Group group = CurrentRevitDocument.Create.NewGroup(elementsInGroup);
                            group.GroupType.Name = $"Polyline_{numberOfPolyline}";

                            // Stores the group type id, not the group instance id, for ClearScene.
                            OutdatedElements.Add(group.GroupType.Id);

                            transaction.Commit();
                        }
                    }

                    numberOfPolyline++;
                }
            }
        }

        /// <summary>
        /// Opens a family document from the first Generic Model template found and adds one
        /// extrusion per building, each in its own transaction. It saves the family to the temp
        /// folder, loads it into the project, places one instance at the origin, tags it and
        /// deletes the saved file. If no template exists, it closes the progress bar, lists the
        /// paths it tried and stops.
        /// </summary>
        internal void CreateBuildings()
        {
            // Generate base name for the old project file
            string familyFilePath = null;

            // Set the options for the SaveAs command
            SaveAsOptions opts = new SaveAsOptions { OverwriteExistingFile = true };

            // Create a new family document based on the Generic Model template
            Document buildingsDocument = null;

            string revitVersion = Revit.Application.Application.VersionNumber;

            // Candidates are tried in this order: two folders under the application's family
            // template path, then imperial and metric folders relative to the current directory,
            // built from the running version number.
            string[] templatePathes = {Path.Combine(Revit.Application.Application.FamilyTemplatePath, @"English_I\Generic Model.rft"),
                                       Path.Combine(Revit.Application.Application.FamilyTemplatePath, @"English-Imperial\Generic Model.rft"),
                                       Path.Combine(Environment.CurrentDirectory,
                                       string.Format(CultureInfo.InvariantCulture, @"..\FormItConverterForRevit{0}\Addon\Resources\{0}\Templates\Imperial", revitVersion), "Generic Model.rft"),
                                       Path.Combine(Environment.CurrentDirectory,
                                       string.Format(CultureInfo.InvariantCulture, @"..\FormItConverterForRevit{0}\Addon\Resources\{0}\Templates\Metric", revitVersion), "Generic Model.rft") };
            // Collects each missing path followed by a blank line, for the error message.
            StringBuilder attemptedPathes = new StringBuilder();
            foreach (string templatePath in templatePathes)
            {
                if (File.Exists(templatePath))
                {
                    buildingsDocument = Revit.Application.Application.NewFamilyDocument(templatePath);
                    break;
                }
                else attemptedPathes.AppendLine(templatePath).AppendLine();
            }

            if (buildingsDocument == null)
            {
                ProgressBar?.Close();
                MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "The file \"{0}\" does not exist in any of the following folders:", "Generic Model.rft"), attemptedPathes.ToString());
                return;
            }

            // Buildings are created only in a family document.
            if (buildingsDocument.IsFamilyDocument)
            {
                // Only the count of this list is read later, to tell whether any building was
                // processed.
                List<double> minZValues = new List<double>();

                for (int i = 0; i < Surface.Buildings.Length; i++)
                {
                    CurveArrArray extrusionProfile = new CurveArrArray();
                    CurveArray primitivePolygon = new CurveArray();

                    double minZValue = 0;

                    bool totalBuildingHeightWasModified = false;
                    // A height near zero is replaced with a default in display units: 6 meters
                    // with no floor count, otherwise 3 meters per floor. For example, 4 floors
                    // give 12 m, about 39.37 if the unit is decimal feet.
                    if (Math.Abs(Surface.Buildings[i].TotalBuildingHeight) < 1e-05)
                    {
                        if (Surface.Buildings[i].NumberOfFloors == 0)
                        {
                            Surface.Buildings[i].TotalBuildingHeight = ConvertMetersInDisplayUnitType(6);
                        }
                        else
                        {
                            Surface.Buildings[i].TotalBuildingHeight = ConvertMetersInDisplayUnitType(Surface.Buildings[i].NumberOfFloors * 3);
                        }

                        totalBuildingHeightWasModified = true;
                    }

                    // The lowest vertex sets the base, so every edge is drawn flat at that height.
                    // Vertex Z values 101, 103 and 102 with altitude 100 put the profile at 1 m.
                    minZValue = GetValuesOfZAxis(Surface.Buildings[i].Vertices).Min();

                    minZValues.Add(minZValue);

                    // The loop stops one short of the last vertex, so the profile closes only if
                    // the vertex list repeats its first point at the end.
                    for (int j = 0; j < Surface.Buildings[i].Vertices.Length - 1; j++)
                    {
                        SurfacePoint vertex = Surface.Buildings[i].Vertices[j];
                        SurfacePoint nextVertex = Surface.Buildings[i].Vertices[j + 1];

                        XYZ point = new XYZ(ConvertMetersInDisplayUnitType(vertex.X), ConvertMetersInDisplayUnitType(vertex.Y), ConvertMetersInDisplayUnitType(minZValue - Surface.Coordinate.Altitude));
                        XYZ point2 = new XYZ(ConvertMetersInDisplayUnitType(nextVertex.X), ConvertMetersInDisplayUnitType(nextVertex.Y), ConvertMetersInDisplayUnitType(minZValue - Surface.Coordinate.Altitude));
                        Autodesk.Revit.DB.Curve polyLine = Line.CreateBound(point, point2);

                        primitivePolygon.Append(polyLine);
                    }

                    extrusionProfile.Append(primitivePolygon);
                    Autodesk.Revit.DB.Extrusion createdExtrusion;

                    // Each building commits separately, so a later failure does not undo earlier
                    // extrusions.
                    using (Transaction transaction = new Transaction(buildingsDocument, "Create buildings"))
                    {
                        FailureHandlingOptions failureHandlingOptions = transaction.GetFailureHandlingOptions();
                        PreProcessorFailureHandler failureProcessor = new PreProcessorFailureHandler();
                        failureHandlingOptions.SetFailuresPreprocessor(failureProcessor);
                        failureHandlingOptions.SetClearAfterRollback(true);
                        transaction.SetFailureHandlingOptions(failureHandlingOptions);

                        transaction.Start();

                        // The sketch plane is horizontal through the start of the second edge,
                        // which lies at the base height. This needs at least two edges.
                        SketchPlane sketchPlane = SketchPlane.Create(buildingsDocument, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, primitivePolygon[1].GetEndPoint(0)));

                        if (ShouldBuildingsBeFlat)
                        {
                            createdExtrusion = buildingsDocument.FamilyCreate.NewExtrusion(true, extrusionProfile, sketchPlane, ConvertMetersInDisplayUnitType(3));
                        }
                        else
                        {
                            // If the building height has been derived from numberOfFloors, we are however not anymore in metric mode:
                            // we don't use ConvertMetersInDisplayUnitType in that case because the height is already in the DisplayUnits mode
                            if (totalBuildingHeightWasModified)
                            {
                                createdExtrusion = buildingsDocument.FamilyCreate.NewExtrusion(true, extrusionProfile, sketchPlane, Surface.Buildings[i].TotalBuildingHeight);
                            }
                            else
                            {
                                createdExtrusion = buildingsDocument.FamilyCreate.NewExtrusion(true, extrusionProfile, sketchPlane, ConvertMetersInDisplayUnitType(Surface.Buildings[i].TotalBuildingHeight));
                            }
                        }

                        // A null extrusion only shows a message; the transaction still commits and
                        // the loop moves on to the next building.
                        if (createdExtrusion == null)
                        {
                            MessageBox.Show(Resources.ExtrusionCreatingFailedMessage);
                        }

                        transaction.Commit();
                    }
                }

                if (minZValues.Count > 0)
                {
                    string pathTempDirectory = Path.Combine(Path.GetTempPath(), "LanreVex_Temp");
                    if (!Directory.Exists(pathTempDirectory))
                    {
                        Directory.CreateDirectory(pathTempDirectory);
                    }

                    // Saves under a name that is not yet taken in the temp folder and returns that
                    // path.
                    familyFilePath = SaveFamilyDocument(pathTempDirectory, buildingsDocument, opts);

                    // The family document is closed unsaved after SaveAs, so LoadFamily reads the
                    // copy on disk.
                    buildingsDocument.Close(false);

                    // Add buildings to main model
                    using (Transaction transaction = new Transaction(CurrentRevitDocument, "Insert buildings"))
                    {
                        transaction.Start();
                        // Inside the project transaction, because loading and placing change the
                        // project.
                        CurrentRevitDocument.LoadFamily(familyFilePath, out Family family);

                        // If the family is already added to the document, family will be null
                        if (family == null)
                        {
                            family = new FilteredElementCollector(CurrentRevitDocument)
                                .OfClass(typeof(Family))
                                .Cast<Family>()
                                .FirstOrDefault(x => x.Name == "LanreVex_Buildings");
                        }

                        FamilyInstance familyInstance = null;
                        // Takes the first type whose family name matches the loaded family's name.
                        FamilySymbol symbol = new FilteredElementCollector(CurrentRevitDocument)
                            .OfClass(typeof(FamilySymbol))
                            .Cast<FamilySymbol>()
                            .FirstOrDefault(x => x.FamilyName == family.Name);

                        if (symbol != null)
                        {
                            if (!symbol.IsActive)
                            {
                                symbol.Activate();
                            }

                            // Each building's profile already lies at its own height in the family: the instance is placed at the origin.
                            familyInstance = CurrentRevitDocument.Create.NewFamilyInstance(XYZ.Zero, symbol, StructuralType.NonStructural);
                        }

                        // Option 2 binds a text parameter to the instance's category and sets it
                        // to mark the instance as a building.
                        SetProjectParametersLonAndLat(familyInstance, 2);
                        // The family id is tracked instead of the instance, so ClearScene removes
                        // the family together with its placed instance.
                        OutdatedElements.Add(family.Id);

                        transaction.Commit();
                    }

                    // The saved file is no longer needed once it is loaded; the temp folder
                    // remains until DeleteTempFolder.
                    File.Delete(familyFilePath);
                }
                else
                {
                    buildingsDocument.Close(false);
                }
            }
        }

        /// <summary>
        /// Converting units of measure system (from meters to feet, for example).
        /// </summary>
        private double ConvertMetersInDisplayUnitType(double pointValue)
        {
            // Converts from meters to the current display unit. For example, 6 m becomes about
            // 19.685 when the unit is decimal feet, and stays 6 when the unit is meters.
            return UnitUtils.Convert(pointValue, DisplayUnitType.DUT_METERS, _currentDisplayUnitType);
        }

        /// <summary>
        /// Points the application at the temp shared-parameter file, gets or creates the group and
        /// definitions, and binds them as instance parameters to the element's category. It then
        /// sets the values and deletes the file. Option 1 writes latitude and longitude numbers;
        /// any other value writes the building text. Binding changes the document, so callers must
        /// already have a transaction open, as both callers do.
        /// </summary>
        private void SetProjectParametersLonAndLat(Element element, int lookupParameter)
        {
            // Get the special LanreVex file with parameters
            GetSharedParametersFile();

            CategorySet categorySet = new CategorySet();
            categorySet.Insert(element.Category);

            // An instance binding on just this element's category, so only elements of that
            // category get the parameters.
            Binding instanceBinding = Revit.Application.Application.Create.NewInstanceBinding(categorySet);

            BindingMap bindingMap = CurrentRevitDocument.ParameterBindings;

            DefinitionGroup definitionGroup = GetDefinitionGroup();

            if (lookupParameter == 1)
            {
                ExternalDefinition definitionLat = CreateDefinition(definitionGroup, "Latitude", ParameterType.Number);
                ExternalDefinition definitionLon = CreateDefinition(definitionGroup, "Longitude", ParameterType.Number);

                bindingMap.Insert(definitionLat, instanceBinding);
                bindingMap.Insert(definitionLon, instanceBinding);

                // LookupParameter finds the parameter by name only after the binding above has
                // been inserted.
                element.LookupParameter("Latitude").Set(Surface.Coordinate.Latitude);
                element.LookupParameter("Longitude").Set(Surface.Coordinate.Longitude);
            }
            else
            {
                ExternalDefinition definitionBuilding = CreateDefinition(definitionGroup, "LanreVex Building", ParameterType.Text);

                bindingMap.Insert(definitionBuilding, instanceBinding);

                element.LookupParameter("LanreVex Building").Set("Building");
            }

            // remove the temporary file with the parameters, cleaning actions
            File.Delete(Revit.Application.Application.SharedParametersFilename);
        }

        /// <summary>
        /// Makes sure the temp folder and an empty parameter file exist, then sets that file as the
        /// application's shared parameter file. Every call to SetProjectParametersLonAndLat deletes
        /// the file afterwards, so the next call gets a new empty file.
        /// </summary>
        private void GetSharedParametersFile()
        {
            string LanreVexTempPath = Path.Combine(Path.GetTempPath(), "LanreVex_Temp");
            if (!Directory.Exists(LanreVexTempPath))
            {
                Directory.CreateDirectory(LanreVexTempPath);
            }

            string LanreVexParameters = Path.Combine(LanreVexTempPath, "LanreVexParameters.txt");
            if (!File.Exists(LanreVexParameters))
            {
                // Creating the stream and disposing it at once leaves an empty file and releases
                // its handle before the application opens it.
                using (File.Create(LanreVexParameters))
                { }
            }

            Revit.Application.Application.SharedParametersFilename = LanreVexParameters;
        }

        /// <summary>
        /// Returns the existing group with this name, or creates it in the open shared parameter
        /// file.
        /// </summary>
        private DefinitionGroup GetDefinitionGroup()
        {
            return Revit.Application.Application.OpenSharedParameterFile().Groups["LanreVex Parameters"] ??
                   Revit.Application.Application.OpenSharedParameterFile().Groups.Create("LanreVex Parameters");
        }

        /// <summary>
        /// Reuses a definition that already has this name, so binding the same name twice in one
        /// file does not create duplicates.
        /// </summary>
        private ExternalDefinition CreateDefinition(DefinitionGroup definitionGroup, string name, ParameterType type)
        {
            return definitionGroup.Definitions[name] as ExternalDefinition ??
                   definitionGroup.Definitions.Create(new ExternalDefinitionCreationOptions(name, type)) as ExternalDefinition;
        }

        /// <summary>
        /// Tries the base file name first, then prefixes 1_, 2_ and so on, until a name is not
        /// taken. For example, if the base name and the 1_ name both exist, the file is saved under
        /// the 2_ name.
        /// </summary>
        private string SaveFamilyDocument(string pathTempDirectory, Document familyDocument, SaveAsOptions saveAsOptions)
        {
            string familyFilePath = string.Format(CultureInfo.InvariantCulture, @"{0}\{1}", pathTempDirectory, @"LanreVex_Buildings.rfa");

            int indexCopyFile = 1;

            while (File.Exists(familyFilePath))
            {
                familyFilePath = string.Format(CultureInfo.InvariantCulture, @"{0}\{1}_{2}", pathTempDirectory, indexCopyFile, @"LanreVex_Buildings.rfa");
                indexCopyFile++;
            }

            familyDocument.SaveAs(familyFilePath, saveAsOptions);

            return familyFilePath;
        }

        /// <summary>
        /// Copies each vertex's Z value, still in meters, in vertex order.
        /// </summary>
        private List<double> GetValuesOfZAxis(SurfacePoint[] vertices)
        {
            List<double> listZValue = new List<double>();

            foreach (var vertex in vertices)
            {
                listZValue.Add(vertex.Z);
            }

            return listZValue;
        }

        /// <summary>
        /// Takes the cross product of the two endpoint positions as the normal and passes the plane
        /// through the line's start. The sketch plane is committed in its own transaction.
        /// </summary>
        private SketchPlane CreatePlane(Line line)
        {
            XYZ lineOrigin = line.GetEndPoint(0);
            XYZ direction = line.GetEndPoint(1);
            var normal = lineOrigin.CrossProduct(direction);

            SketchPlane sketchPlane = null;
            using (Transaction transaction = new Transaction(CurrentRevitDocument, "Create plane"))
            {
                transaction.Start();

                Plane plane = Plane.CreateByNormalAndOrigin(normal, lineOrigin);
                sketchPlane = SketchPlane.Create(CurrentRevitDocument, plane);

                transaction.Commit();
            }

            return sketchPlane;
        }

        /// <summary>
        /// Sets the document's length display unit, commits it, and then updates the conversion
        /// target.
        /// </summary>
        public void ChangeUnitTypeLength(DisplayUnitType displayUnitType)
        {
            Units currentUnits = CurrentRevitDocument.GetUnits();
            currentUnits.SetFormatOptions(UnitType.UT_Length, new FormatOptions(displayUnitType));

            using (Transaction transaction = new Transaction(CurrentRevitDocument, "Change unit LENGTH"))
            {
                transaction.Start();

                CurrentRevitDocument.SetUnits(currentUnits);

                transaction.Commit();
            }

            // Set after the commit, so every later conversion produces values in the new unit.
            _currentDisplayUnitType = displayUnitType;
        }

        /// <summary>
        /// Returns both the document and the conversion target to the unit captured in the
        /// constructor.
        /// </summary>
        public void RestoreOriginUnitTypeLength()
        {
            ChangeUnitTypeLength(_originDisplayUnitType);
        }

        /// <summary>
        /// Hides a category in one view, inside its own transaction. An unknown category, or one
        /// without visibility control in that view, is left unchanged.
        /// </summary>
        private void HideCategoryInView(View view, BuiltInCategory categoryID)
        {
            using (Transaction transaction = new Transaction(CurrentRevitDocument, "Hide Category in View"))
            {
                transaction.Start();

                // Get the Category object for the given category.
                Category category = Category.GetCategory(CurrentRevitDocument, categoryID);

                // Check that the Category object is not null and supports visibility control in the view.
                if (category != null && category.get_AllowsVisibilityControl(view))
                {
                    category.set_Visible(view, false);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Puts every non-type element in eligible model categories into one group named Origin
        /// model. Elements already created by this class are included if they fall in those
        /// categories. It skips all work if a group with that name exists, and creates no group
        /// when nothing is found.
        /// </summary>
        public void GroupUserModel()
        {
            if (IsElementExistInCurrentDocument(typeof(Group), "Origin model"))
            {
                return;
            }

            using (Transaction transaction = new Transaction(CurrentRevitDocument, "Group user model"))
            {
                transaction.Start();
                List<ElementId> elementsInGroup = new List<ElementId>();
                // Each category is collected separately and the ids are joined into one list for a
                // single NewGroup call.
                foreach (BuiltInCategory builtInCategory in GetCategoriesForGrouping())
                {
                    var elements = new FilteredElementCollector(CurrentRevitDocument)
                        .WherePasses(new ElementCategoryFilter(builtInCategory))
                        .WhereElementIsNotElementType()
                        .ToElementIds();

                    elementsInGroup.AddRange(elements);
                }

                if (elementsInGroup.Count > 0)
                {
                    Group group = CurrentRevitDocument.Create.NewGroup(elementsInGroup);
                    group.GroupType.Name = "Origin model";
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Keeps top-level categories that are model categories and accept bound parameters.
        /// </summary>
        private List<BuiltInCategory> GetCategoriesForGrouping()
        {
            List<BuiltInCategory> builtInCategories = new List<BuiltInCategory>();

            foreach (Category cat in CurrentRevitDocument.Settings.Categories)
            {
                if (cat.AllowsBoundParameters && cat.CategoryType == CategoryType.Model)
                {
                    // Converts the category's integer id to the built-in category enum value.
                    builtInCategories.Add((BuiltInCategory)cat.Id.IntegerValue);
                }
            }

            return builtInCategories;
        }

        /// <summary>
        /// Deletes every tracked element that still exists, in one transaction, and keeps the ids
        /// that failed in the list for a later call.
        /// </summary>
        public void ClearScene()
        {
            // The snapshot is taken before any deletion, so RestoreOutdatedElements can bring back
            // the full list.
            OutdatedElementsBackup = new List<ElementId>(OutdatedElements);

            using (Transaction transaction = new Transaction(CurrentRevitDocument, "Clear scene"))
            {
                transaction.Start();

                List<ElementId> removedElementsId = new List<ElementId>();

                foreach (ElementId elementId in OutdatedElements)
                {
                    // Deleting an element can also remove others that are tracked, so ids that no
                    // longer resolve are skipped.
                    if (CurrentRevitDocument.GetElement(elementId) != null)
                    {
                        try
                        {
                            CurrentRevitDocument.Delete(elementId);
                            removedElementsId.Add(elementId);
                        }
                        // Fails if the element was previously deleted (in this transaction for instance)
                        // or if, without deleting, one tried to delete a child first
                        catch (ArgumentException)
                        {
                        }
                    }
                }

                // Ids are removed after the loop because the list cannot change while it is being
                // enumerated.
                foreach (ElementId removedElementId in removedElementsId)
                {
                    OutdatedElements.Remove(removedElementId);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Matches by exact name, within the given element class only.
        /// </summary>
        private bool IsElementExistInCurrentDocument(Type elementType, string elementName)
        {
            return new FilteredElementCollector(CurrentRevitDocument).OfClass(elementType).FirstOrDefault(e => e.Name == elementName) != null;
        }

        /// <summary>
        /// Replaces the shared list with the snapshot from the last ClearScene on this instance, so
        /// ClearScene must have run first.
        /// </summary>
        public void RestoreOutdatedElements()
        {
            OutdatedElements.Clear();
            OutdatedElements.AddRange(OutdatedElementsBackup);
        }

        /// <summary>
        /// Deletes the temp folder recursively, including any saved family file or parameter file
        /// still inside it.
        /// </summary>
        public void DeleteTempFolder()
        {
            string pathTempDirectory = Path.Combine(Path.GetTempPath(), "LanreVex_Temp");
            // Clear temp folder
            if (Directory.Exists(pathTempDirectory))
            {
                Directory.Delete(pathTempDirectory, true);
            }
        }

        #endregion Methods
    }
}
