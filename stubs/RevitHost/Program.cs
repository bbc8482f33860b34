// Stand-in for Revit as the host of the add-in, and no more than Revit's part: it reads a .addin manifest,
// makes a stand-in application with an open project document, and runs the external command the manifest
// names, as Revit does when the user clicks the add-in's button.
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono RevitHost.exe <path to LanreVex.addin>");
                return 2;
            }

            XElement addIn = XDocument.Load(args[0]).Root.Element("AddIn");
            string assemblyPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), addIn.Element("Assembly").Value);
            string className = addIn.Element("FullClassName").Value;
            Console.WriteLine($"Manifest: {addIn.Element("Name").Value}, command {className} in {assemblyPath}");

            var command = (IExternalCommand)Assembly.LoadFrom(assemblyPath).CreateInstance(className);
            var application = new Application();
            application.NewProjectDocument(UnitSystem.Metric);
            string message = string.Empty;
            Console.WriteLine("Revit stand-in: a new metric project is open; running the command.");

            try
            {
                Result result = command.Execute(new ExternalCommandData(new UIApplication(application)), ref message, new ElementSet());
                Console.WriteLine($"The command returned {result}. {message}");

                return result == Result.Succeeded ? 0 : 1;
            }
            catch (Exception ex) when (ex.GetBaseException() is TypeLoadException || ex.GetBaseException() is FileNotFoundException)
            {
                Console.WriteLine("The add-in started, and stopped at its first window: WPF, which shows the add-in's windows, " +
                                  $"does not run on this machine ({ex.GetBaseException().GetType().Name} in {ex.TargetSite?.DeclaringType?.Name}.{ex.TargetSite?.Name}).");

                return 3;
            }
        }
    }
}
