/*
 * Builds a fresh Revit project for a test: a metric project document, command data wrapping its
 * application, and the user's model. The user's model is a generic model family made in a family
 * document, saved to a temporary .rfa file, loaded into the project and placed once.
 * GetSurfaceModel's static OutdatedElements list is emptied first, because statics outlive a
 * project within one test process.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace LanreVex.Tests
{
    /// <summary>
    /// A project open in a new session of the Revit stand-in, holding the user's model: a 10 x 10 x 3 m block,
    /// a generic model.
    /// </summary>
    internal class RevitProject
    {
        public RevitProject()
        {
            // A new Revit session loads the add-in afresh: no elements are left from an earlier session.
            ((System.Collections.Generic.List<ElementId>)typeof(LanreVex.Revit.App.GetSurfaceModel)
                .GetProperty("OutdatedElements", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .GetValue(null)).Clear();
            var application = new Application();
            Document = application.NewProjectDocument(UnitSystem.Metric);
            CommandData = new ExternalCommandData(new UIApplication(application));

            Document family = application.NewFamilyDocument(Path.Combine(application.FamilyTemplatePath, @"English_I\Generic Model.rft"));
            string familyFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rfa");

            using (var transaction = new Transaction(family, "User block"))
            {
                transaction.Start();
                // Corners are given in feet, Revit's internal length unit: a 10 m square, which
                // NewExtrusion below raises 3 m.
                var corners = new[] { new XYZ(0, 0, 0), new XYZ(Feet(10), 0, 0), new XYZ(Feet(10), Feet(10), 0), new XYZ(0, Feet(10), 0) };
                var loop = new CurveArray();

                for (int i = 0; i < corners.Length; i++)
                {
                    // (i + 1) % 4 closes the loop, so the last edge runs from corner 3 back to
                    // corner 0.
                    loop.Append(Line.CreateBound(corners[i], corners[(i + 1) % corners.Length]));
                }

                var profile = new CurveArrArray();
                profile.Append(loop);
                family.FamilyCreate.NewExtrusion(true, profile, SketchPlane.Create(family, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero)), Feet(3));
                transaction.Commit();
            }

            family.SaveAs(familyFile, new SaveAsOptions());

            using (var transaction = new Transaction(Document, "Place user block"))
            {
                transaction.Start();
                Document.LoadFamily(familyFile, out Family loaded);
                // Single throws unless the loaded block is the document's one FamilySymbol.
                FamilySymbol symbol = new FilteredElementCollector(Document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().Single();
                // A symbol must be active before an instance of it can be placed.
                symbol.Activate();
                // Placed at (5, 5, 0) m, the block spans 5 to 15 m in X and in Y.
                UserModel = Document.Create.NewFamilyInstance(new XYZ(Feet(5), Feet(5), 0), symbol, StructuralType.NonStructural);
                transaction.Commit();
            }

            // The family is loaded by now, so its temporary file can be deleted.
            File.Delete(familyFile);
        }

        public Document Document { get; }

        public ExternalCommandData CommandData { get; }

        public FamilyInstance UserModel { get; }

        /// <summary>
        /// There are 0.3048 m in a foot, so 10 m is about 32.81 ft.
        /// </summary>
        public static double Feet(double meters) => meters / 0.3048;

        public T[] All<T>() where T : Element => new FilteredElementCollector(Document).OfClass(typeof(T)).Cast<T>().ToArray();
    }
}
