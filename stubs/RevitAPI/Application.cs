// Stand-in for Autodesk Revit (a CAD system that is not rebuilt): the application, which opens documents,
// supplies the family templates and the shared parameter file, and the UI objects that hand them to an
// external command. The documents are held in memory.
using System.IO;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        /// <summary>
        /// Starts the stand-in: its family template folder holds the Generic Model template.
        /// </summary>
        public Application()
        {
            FamilyTemplatePath = Path.Combine(Path.GetTempPath(), "RevitStandIn", "Family Templates");
            string template = Path.Combine(FamilyTemplatePath, @"English_I\Generic Model.rft");
            Directory.CreateDirectory(Path.GetDirectoryName(template));
            File.WriteAllText(template, "Generic Model family template (Revit stand-in)");
        }

        public string VersionNumber => "2021";

        public string FamilyTemplatePath { get; }

        public string SharedParametersFilename { get; set; } = string.Empty;

        public double ShortCurveTolerance => Line.ShortCurveTolerance;

        public Creation.Application Create { get; } = new Creation.Application();

        internal Document ActiveDocument { get; private set; }

        /// <summary>
        /// Opens a new project document, in millimeters or in feet and inches; it becomes the active one.
        /// </summary>
        public Document NewProjectDocument(UnitSystem unitSystem)
        {
            return ActiveDocument = new Document(this, false,
                unitSystem == UnitSystem.Metric ? DisplayUnitType.DUT_MILLIMETERS : DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES);
        }

        public Document NewFamilyDocument(string templateFileName)
        {
            if (!File.Exists(templateFileName))
            {
                throw new Exceptions.FileNotFoundException("The family template does not exist: " + templateFileName);
            }

            return new Document(this, true, DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES);
        }

        /// <returns>The shared parameter file, or null when none is set or it does not exist.</returns>
        public DefinitionFile OpenSharedParameterFile()
        {
            return File.Exists(SharedParametersFilename) ? new DefinitionFile(SharedParametersFilename) : null;
        }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Succeeded,
        Failed,
        Cancelled
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application)
        {
            Application = application;
        }

        public ApplicationServices.Application Application { get; }

        public UIDocument ActiveUIDocument => Application.ActiveDocument == null ? null : new UIDocument(Application.ActiveDocument);
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                if (value?.Document != Document)
                {
                    throw new Exceptions.ArgumentException("The view is not a view of this document.");
                }

                Document.ActiveView = value;
            }
        }
    }
}
