// Stand-in for Autodesk Revit (a CAD system that is not rebuilt): a document held in memory, its
// transactions with their failure handling, and its units.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Exceptions;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        private Dictionary<int, Element> _elements = new Dictionary<int, Element>();
        private int _nextId = 1;
        private Units _units;
        private bool _isClosed;

        internal Document(Application application, bool isFamilyDocument, DisplayUnitType lengthUnits)
        {
            Application = application;
            IsFamilyDocument = isFamilyDocument;
            _units = new Units(lengthUnits);
            Settings = new Settings(this);
            Create = new Creation.Document(this);
            ParameterBindings = new BindingMap();

            using (var transaction = new Transaction(this, "New document"))
            {
                transaction.Start();

                foreach (Category category in Settings.Categories.Where(category => category.Color != null))
                {
                    category.Material = AddElement(new Material { Name = category.Name, Color = category.Color });
                }

                if (isFamilyDocument)
                {
                    FamilyCreate = new Creation.FamilyItemFactory(this);
                }
                else
                {
                    ProjectInformation = AddElement(new ProjectInformation(Settings.Categories.Get(BuiltInCategory.OST_ProjectInformation)));
                    var viewFamilyType = AddElement(new ViewFamilyType(ViewFamily.ThreeDimensional) { Name = "3D View" });
                    ActiveView = View3D.CreateIsometric(this, viewFamilyType.Id);
                    ActiveView.Name = "{3D}";
                }

                transaction.Commit();
            }
        }

        public Application Application { get; }

        public bool IsFamilyDocument { get; }

        public ProjectInformation ProjectInformation { get; }

        public View ActiveView { get; internal set; }

        public Creation.Document Create { get; }

        public Creation.FamilyItemFactory FamilyCreate { get; }

        public Settings Settings { get; }

        public BindingMap ParameterBindings { get; }

        internal Transaction OpenTransaction { get; set; }

        internal IEnumerable<Element> Elements => _elements.Values;

        public Units GetUnits() => _units.Copy();

        public void SetUnits(Units units)
        {
            EnsureModifiable();
            _units = units.Copy();
        }

        public Element GetElement(ElementId id)
        {
            // A null id gives null here, while Revit throws an ArgumentNullException for a null
            // id.
            return id != null && _elements.TryGetValue(id.IntegerValue, out Element element) ? element : null;
        }

        /// <summary>
        /// Deletes the element and the elements that depend on it (the groups of a group type, the members
        /// of a group, the types and instances of a family).
        /// </summary>
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            EnsureModifiable();

            if (GetElement(elementId) == null)
            {
                throw new Exceptions.ArgumentException("The element does not exist in the document.");
            }

            var deleted = new List<ElementId>();
            DeleteWithDependents(elementId, deleted);

            return deleted;
        }

        /// <summary>
        /// Loads a family saved by <see cref="SaveAs"/> from a family document; the family is named after the file.
        /// </summary>
        /// <returns><c>false</c>, with no family, when a family of that name is already loaded.</returns>
        public bool LoadFamily(string filename, out Family family)
        {
            EnsureModifiable();
            family = null;

            if (!File.Exists(filename))
            {
                throw new Exceptions.FileNotFoundException("The family file does not exist: " + filename);
            }

            if (!string.Equals(Path.GetExtension(filename), ".rfa", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exceptions.ArgumentException("The file is not a family file (.rfa): " + filename);
            }

            // Revit runs on Windows: the family takes the file's name after the last '\'.
            string name = Path.GetFileNameWithoutExtension(filename.Replace('\\', '/'));

            if (Elements.OfType<Family>().Any(loaded => loaded.Name == name))
            {
                return false;
            }

            // Only the JSON that SaveAs in this stub writes can be read here, whereas Revit loads
            // real family files.
            var saved = JsonConvert.DeserializeObject<SavedFamily>(File.ReadAllText(filename));
            family = AddElement(new Family(Settings.Categories.Get(saved.Category)) { Name = name });
            AddElement(new FamilySymbol(family, saved.Solids.Select(solid => solid.ToSolid()).ToList()) { Name = name });

            return true;
        }

        /// <summary>
        /// Saves the family document's extrusions to the file.
        /// </summary>
        public void SaveAs(string filepath, SaveAsOptions options)
        {
            if (!IsFamilyDocument)
            {
                throw new Exceptions.InvalidOperationException("The stand-in saves family documents only.");
            }

            if (File.Exists(filepath) && !options.OverwriteExistingFile)
            {
                throw new Exceptions.InvalidOperationException("The file already exists: " + filepath);
            }

            var saved = new SavedFamily
            {
                Category = BuiltInCategory.OST_GenericModel,
                Solids = Elements.OfType<Extrusion>().Select(extrusion => SavedSolid.From(extrusion.Solid)).ToList()
            };
            // The file holds JSON of the extrusions' profiles and directions and a fixed Generic
            // Model category, not a family file that Revit itself could open.
            File.WriteAllText(filepath, JsonConvert.SerializeObject(saved));
        }

        /// <summary>
        /// The saveModified argument is ignored and nothing is written, unlike Revit, where true
        /// saves the changes before closing; Revit also refuses to close the active document from
        /// the API, which this stub closes.
        /// </summary>
        public bool Close(bool saveModified)
        {
            _isClosed = true;

            return true;
        }

        internal T AddElement<T>(T element) where T : Element
        {
            EnsureModifiable();
            element.Attach(this, new ElementId(_nextId++));
            _elements[element.Id.IntegerValue] = element;

            return element;
        }

        internal void EnsureModifiable()
        {
            if (_isClosed)
            {
                throw new Exceptions.InvalidOperationException("The document is closed.");
            }

            if (OpenTransaction == null)
            {
                throw new ModificationOutsideTransactionException();
            }
        }

        internal (Dictionary<int, Element> elements, Units units, View activeView, Action[] restoreParameterValues) Snapshot() =>
            (new Dictionary<int, Element>(_elements), _units, ActiveView, Elements.SelectMany(element => element.Parameters).Select(parameter => parameter.Snapshot()).ToArray());

        internal void Restore((Dictionary<int, Element> elements, Units units, View activeView, Action[] restoreParameterValues) snapshot)
        {
            (_elements, _units, ActiveView, _) = snapshot;

            foreach (Action restoreParameterValue in snapshot.restoreParameterValues)
            {
                restoreParameterValue();
            }
        }

        private void DeleteWithDependents(ElementId elementId, List<ElementId> deleted)
        {
            Element element = GetElement(elementId);

            if (element == null)
            {
                return;
            }

            _elements.Remove(elementId.IntegerValue);
            deleted.Add(elementId);

            foreach (ElementId dependent in Elements.Where(candidate => candidate.DependsOn(element)).Select(candidate => candidate.Id).ToList())
            {
                DeleteWithDependents(dependent, deleted);
            }
        }

        private class SavedFamily
        {
            public BuiltInCategory Category { get; set; }

            public List<SavedSolid> Solids { get; set; }
        }

        private class SavedSolid
        {
            public List<List<double[]>> Profile { get; set; }

            public double[] Direction { get; set; }

            public static SavedSolid From(Solid solid) => new SavedSolid
            {
                Profile = solid.Profile.Select(loop => loop.Select(point => new[] { point.X, point.Y, point.Z }).ToList()).ToList(),
                Direction = new[] { solid.Direction.X, solid.Direction.Y, solid.Direction.Z }
            };

            public Solid ToSolid() => new Solid(
                Profile.Select(loop => loop.Select(point => new XYZ(point[0], point[1], point[2])).ToList()).ToList(),
                new XYZ(Direction[0], Direction[1], Direction[2]));
        }
    }

    public class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
    }

    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        RolledBack,
        Committed
    }

    /// <summary>
    /// Groups the changes of a document; the changes of a transaction that is not committed are rolled back.
    /// The roll back restores the elements, units, active view and parameter values of the document, not the other values changed on kept elements.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly Document _document;
        private FailureHandlingOptions _failureHandlingOptions = new FailureHandlingOptions();
        private (Dictionary<int, Element>, Units, View, Action[]) _snapshot;

        public Transaction(Document document, string name)
        {
            _document = document;
        }

        private TransactionStatus Status { get; set; }

        public TransactionStatus Start()
        {
            if (_document.OpenTransaction != null)
            {
                throw new Exceptions.InvalidOperationException("Another transaction is already open in the document.");
            }

            _snapshot = _document.Snapshot();
            _document.OpenTransaction = this;

            return Status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            EnsureStarted();
            // The failure list here always starts empty, so only the preprocessor's own answer can
            // turn the commit into a rollback; in Revit the failures the changes raised are posted
            // and processed at this point.
            var failures = new FailuresAccessor(new List<FailureMessageAccessor>());
            FailureProcessingResult result = _failureHandlingOptions.FailuresPreprocessor?.PreprocessFailures(failures)
                                             ?? FailureProcessingResult.Continue;

            if (result == FailureProcessingResult.ProceedWithRollBack || failures.HasErrors)
            {
                return RollBack();
            }

            _document.OpenTransaction = null;

            return Status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            EnsureStarted();
            _document.Restore(_snapshot);
            _document.OpenTransaction = null;

            return Status = TransactionStatus.RolledBack;
        }

        public FailureHandlingOptions GetFailureHandlingOptions() => _failureHandlingOptions;

        public void SetFailureHandlingOptions(FailureHandlingOptions options)
        {
            _failureHandlingOptions = options;
        }

        public void Dispose()
        {
            if (Status == TransactionStatus.Started)
            {
                RollBack();
            }
        }

        private void EnsureStarted()
        {
            if (Status != TransactionStatus.Started)
            {
                throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            }
        }
    }

    /// <summary>
    /// Groups transactions: rolling the group back undoes the transactions committed in it (their elements
    /// units, active view and parameter values, as <see cref="Transaction"/> does).
    /// </summary>
    public class TransactionGroup : IDisposable
    {
        private readonly Document _document;
        private (Dictionary<int, Element>, Units, View, Action[]) _snapshot;

        public TransactionGroup(Document document, string name)
        {
            _document = document;
        }

        private TransactionStatus Status { get; set; }

        public TransactionStatus Start()
        {
            if (_document.OpenTransaction != null)
            {
                throw new Exceptions.InvalidOperationException("A transaction is open in the document.");
            }

            _snapshot = _document.Snapshot();

            return Status = TransactionStatus.Started;
        }

        /// <summary>
        /// Nothing is merged and the group's state is not checked, whereas Revit merges the group's
        /// committed transactions into one undo step and throws when the group is not started.
        /// </summary>
        public TransactionStatus Assimilate() => Status = TransactionStatus.Committed;

        /// <summary>
        /// There is no check that the group was started, whereas Revit throws an exception when a
        /// group that is not started is rolled back.
        /// </summary>
        public TransactionStatus RollBack()
        {
            _document.Restore(_snapshot);

            return Status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (Status == TransactionStatus.Started)
            {
                RollBack();
            }
        }
    }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor FailuresPreprocessor { get; private set; }

        /// <summary>
        /// Transaction in this file never reads this flag, whereas in Revit it clears the failures
        /// left after a rollback.
        /// </summary>
        internal bool ClearAfterRollback { get; private set; }

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
        {
            FailuresPreprocessor = preprocessor;

            return this;
        }

        public FailureHandlingOptions SetClearAfterRollback(bool clearAfterRollback)
        {
            ClearAfterRollback = clearAfterRollback;

            return this;
        }
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public enum FailureProcessingResult
    {
        Continue,
        ProceedWithCommit,
        ProceedWithRollBack
    }

    public enum FailureSeverity
    {
        None,
        Warning,
        Error
    }

    /// <summary>
    /// The failures a transaction met. The stand-in's elements raise none.
    /// </summary>
    public class FailuresAccessor
    {
        private readonly List<FailureMessageAccessor> _failures;

        internal FailuresAccessor(List<FailureMessageAccessor> failures)
        {
            _failures = failures;
        }

        internal bool HasErrors => _failures.Any(failure => failure.GetSeverity() == FailureSeverity.Error);

        public IList<FailureMessageAccessor> GetFailureMessages() => _failures.ToList();

        public void DeleteWarning(FailureMessageAccessor failure)
        {
            if (failure.GetSeverity() != FailureSeverity.Warning)
            {
                throw new Exceptions.ArgumentException("Only warnings can be deleted.");
            }

            _failures.Remove(failure);
        }
    }

    public class FailureMessageAccessor
    {
        private readonly FailureSeverity _severity;

        internal FailureMessageAccessor(FailureSeverity severity)
        {
            _severity = severity;
        }

        public FailureSeverity GetSeverity() => _severity;
    }

    public enum UnitType
    {
        UT_Length
    }

    public enum UnitSystem
    {
        Metric,
        Imperial
    }

    public enum DisplayUnitType
    {
        DUT_METERS,
        DUT_CENTIMETERS,
        DUT_MILLIMETERS,
        DUT_DECIMAL_FEET,
        DUT_FEET_FRACTIONAL_INCHES,
        DUT_DECIMAL_INCHES
    }

    public class FormatOptions
    {
        public FormatOptions(DisplayUnitType displayUnits)
        {
            DisplayUnits = displayUnits;
        }

        public DisplayUnitType DisplayUnits { get; set; }
    }

    public class Units
    {
        private readonly Dictionary<UnitType, FormatOptions> _formatOptions = new Dictionary<UnitType, FormatOptions>();

        internal Units(DisplayUnitType lengthUnits)
        {
            _formatOptions[UnitType.UT_Length] = new FormatOptions(lengthUnits);
        }

        public FormatOptions GetFormatOptions(UnitType unitType) => new FormatOptions(_formatOptions[unitType].DisplayUnits);

        public void SetFormatOptions(UnitType unitType, FormatOptions options)
        {
            _formatOptions[unitType] = new FormatOptions(options.DisplayUnits);
        }

        internal Units Copy()
        {
            var copy = new Units(DisplayUnitType.DUT_DECIMAL_FEET);

            foreach (var pair in _formatOptions)
            {
                copy.SetFormatOptions(pair.Key, pair.Value);
            }

            return copy;
        }
    }

    public static class UnitUtils
    {
        private static readonly Dictionary<DisplayUnitType, double> _meters = new Dictionary<DisplayUnitType, double>
        {
            { DisplayUnitType.DUT_METERS, 1 },
            { DisplayUnitType.DUT_CENTIMETERS, 0.01 },
            { DisplayUnitType.DUT_MILLIMETERS, 0.001 },
            { DisplayUnitType.DUT_DECIMAL_FEET, 0.3048 },
            { DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES, 0.3048 },
            { DisplayUnitType.DUT_DECIMAL_INCHES, 0.0254 }
        };

        /// <summary>
        /// Converts a length from one unit to another.
        /// </summary>
        public static double Convert(double value, DisplayUnitType currentDisplayUnit, DisplayUnitType desiredDisplayUnit)
        {
            return value * _meters[currentDisplayUnit] / _meters[desiredDisplayUnit];
        }
    }
}
