// Stand-in for Autodesk Revit (a CAD system that is not rebuilt): the elements of a document, their
// categories and parameters, and the views.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public ElementId(BuiltInCategory category)
            : this((int)category)
        {
        }

        public static ElementId InvalidElementId { get; } = new ElementId(-1);

        public int IntegerValue { get; }

        public bool Equals(ElementId other) => other != null && other.IntegerValue == IntegerValue;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => IntegerValue;

        public override string ToString() => IntegerValue.ToString();
    }

    public class Element
    {
        private readonly Dictionary<string, Parameter> _parameters = new Dictionary<string, Parameter>();
        private string _name = string.Empty;

        public ElementId Id { get; private set; }

        public Document Document { get; private set; }

        public Category Category { get; internal set; }

        public virtual string Name
        {
            get => _name;
            set
            {
                Document?.EnsureModifiable();

                if ((this is View || this is ElementType) && Document != null &&
                    Document.Elements.Any(other => other != this && other.GetType() == GetType() && other.Name == value))
                {
                    throw new Exceptions.ArgumentException($"The name \"{value}\" is already in use.");
                }

                _name = value;
            }
        }

        /// <summary>
        /// Finds the parameter of that name, a shared parameter included when its definition is bound to the
        /// element's category.
        /// </summary>
        public Parameter LookupParameter(string name)
        {
            if (!_parameters.TryGetValue(name, out Parameter parameter))
            {
                // Only shared parameters bound to the element's category are found here, and any
                // other name gives null, whereas Revit also finds built-in and family parameters
                // by name.
                Definition definition = Document.ParameterBindings.GetBoundDefinition(name, Category);

                if (definition == null)
                {
                    return null;
                }

                parameter = _parameters[name] = new Parameter(this, definition);
            }

            return parameter;
        }

        /// <summary>
        /// options is ignored, so detail level and view make no difference here, unlike Revit.
        /// </summary>
        public GeometryElement get_Geometry(Options options) => GetGeometry();

        internal IEnumerable<Parameter> Parameters => _parameters.Values;

        internal virtual GeometryElement GetGeometry() => null;

        internal void Attach(Document document, ElementId id)
        {
            Document = document;
            Id = id;
        }

        /// <summary>
        /// Whether the element is deleted with the other one: the members of a group are.
        /// </summary>
        internal virtual bool DependsOn(Element element) => element is Group group && group.Members.Contains(Id);
    }

    public class ElementType : Element
    {
    }

    public class ElementSet : IEnumerable<Element>
    {
        private readonly List<Element> _elements = new List<Element>();

        public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum BuiltInCategory
    {
        OST_Walls = -2000011,
        OST_Floors = -2000032,
        OST_Lines = -2000051,
        OST_IOSModelGroups = -2000095,
        OST_GenericModel = -2000151,
        OST_Levels = -2000240,
        OST_Topography = -2001340,
        OST_ProjectInformation = -2003101
    }

    public enum CategoryType
    {
        Model,
        Annotation,
        Internal
    }

    public class Category
    {
        internal Category(BuiltInCategory category, string name, CategoryType categoryType, bool allowsBoundParameters, Color color = null)
        {
            Color = color;
            Id = new ElementId(category);
            Name = name;
            CategoryType = categoryType;
            AllowsBoundParameters = allowsBoundParameters;
        }

        public ElementId Id { get; }

        public string Name { get; }

        public CategoryType CategoryType { get; }

        public bool AllowsBoundParameters { get; }

        /// <summary>
        /// The material the category's elements are drawn with.
        /// </summary>
        public Material Material { get; internal set; }

        internal Color Color { get; }

        public static Category GetCategory(Document document, BuiltInCategory categoryId) => document.Settings.Categories.Get(categoryId);

        /// <summary>
        /// The view argument is ignored, so the answer depends only on the category type, whereas
        /// Revit answers for the given view.
        /// </summary>
        public bool get_AllowsVisibilityControl(View view) => CategoryType == CategoryType.Model || CategoryType == CategoryType.Annotation;

        public void set_Visible(View view, bool visible)
        {
            view.SetCategoryHidden(Id, !visible);
        }
    }

    public class Categories : IEnumerable<Category>
    {
        /// <summary>
        /// Only these eight categories exist in the stub, each with a fixed color, and Get throws
        /// InvalidOperationException through First for any other built-in category, while a Revit
        /// document holds the full set.
        /// </summary>
        private readonly List<Category> _categories = new List<Category>
        {
            new Category(BuiltInCategory.OST_Walls, "Walls", CategoryType.Model, true, new Color(200, 196, 186)),
            new Category(BuiltInCategory.OST_Floors, "Floors", CategoryType.Model, true, new Color(160, 160, 160)),
            new Category(BuiltInCategory.OST_GenericModel, "Generic Models", CategoryType.Model, true, new Color(128, 128, 128)),
            new Category(BuiltInCategory.OST_Topography, "Topography", CategoryType.Model, true, new Color(141, 116, 84)),
            new Category(BuiltInCategory.OST_Lines, "Lines", CategoryType.Model, false, new Color(0, 0, 0)),
            new Category(BuiltInCategory.OST_IOSModelGroups, "Model Groups", CategoryType.Model, false),
            new Category(BuiltInCategory.OST_Levels, "Levels", CategoryType.Annotation, false),
            new Category(BuiltInCategory.OST_ProjectInformation, "Project Information", CategoryType.Internal, true)
        };

        public IEnumerator<Category> GetEnumerator() => _categories.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal Category Get(BuiltInCategory category) => _categories.First(candidate => candidate.Id.IntegerValue == (int)category);
    }

    public class Settings
    {
        internal Settings(Document document)
        {
        }

        public Categories Categories { get; } = new Categories();
    }

    /// <summary>
    /// Only Double and String exist here, whereas Revit also has None, Integer and ElementId
    /// storage, so every non-text parameter type is stored as a double in this stub.
    /// </summary>
    public enum StorageType
    {
        Double,
        String
    }

    public class Parameter
    {
        private readonly Element _element;
        private double _double;
        private string _string;

        internal Parameter(Element element, Definition definition)
        {
            _element = element;
            Definition = definition;
        }

        public Definition Definition { get; }

        public StorageType StorageType => Definition.ParameterType == ParameterType.Text ? StorageType.String : StorageType.Double;

        public bool Set(double value)
        {
            _element.Document.EnsureModifiable();

            if (StorageType != StorageType.Double)
            {
                return false;
            }

            _double = value;

            return true;
        }

        public bool Set(string value)
        {
            _element.Document.EnsureModifiable();

            if (StorageType != StorageType.String)
            {
                return false;
            }

            _string = value;

            return true;
        }

        public double AsDouble() => _double;

        public string AsString() => _string;

        /// <summary>
        /// Keeps the value, for a roll back to restore.
        /// </summary>
        internal Action Snapshot()
        {
            (double number, string text) = (_double, _string);

            return () => (_double, _string) = (number, text);
        }
    }

    public class ProjectInformation : Element
    {
        internal ProjectInformation(Category category)
        {
            Category = category;
            Name = "Project Information";
        }
    }

    /// <summary>
    /// Only the 3D family is defined here, whereas Revit's ViewFamily has many more.
    /// </summary>
    public enum ViewFamily
    {
        ThreeDimensional
    }

    public enum DisplayStyle
    {
        Shading,
        Realistic
    }

    public class ViewFamilyType : ElementType
    {
        internal ViewFamilyType(ViewFamily viewFamily)
        {
            ViewFamily = viewFamily;
        }

        public ViewFamily ViewFamily { get; }
    }

    public class View : Element
    {
        private readonly HashSet<ElementId> _hiddenCategories = new HashSet<ElementId>();
        private DisplayStyle _displayStyle = DisplayStyle.Shading;

        public DisplayStyle DisplayStyle
        {
            get => _displayStyle;
            set
            {
                Document.EnsureModifiable();
                _displayStyle = value;
            }
        }

        public bool GetCategoryHidden(ElementId categoryId) => _hiddenCategories.Contains(categoryId);

        internal void SetCategoryHidden(ElementId categoryId, bool hidden)
        {
            Document.EnsureModifiable();

            if (hidden)
            {
                _hiddenCategories.Add(categoryId);
            }
            else
            {
                _hiddenCategories.Remove(categoryId);
            }
        }
    }

    public class View3D : View
    {
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType type) || type.ViewFamily != ViewFamily.ThreeDimensional)
            {
                throw new Exceptions.ArgumentException("The view family type is not a 3D view type.");
            }

            var view = document.AddElement(new View3D());
            view.Name = "3D View " + view.Id;

            return view;
        }
    }

    public class SketchPlane : Element
    {
        private Plane _plane;

        public static SketchPlane Create(Document document, Plane plane)
        {
            return document.AddElement(new SketchPlane { _plane = plane });
        }

        public Plane GetPlane() => _plane;
    }

    public abstract class CurveElement : Element
    {
        public Curve GeometryCurve { get; internal set; }
    }

    public class ModelCurve : CurveElement
    {
        internal override GeometryElement GetGeometry() => new GeometryElement(new[] { GeometryCurve });
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; }

        public byte Green { get; }

        public byte Blue { get; }
    }

    public class Material : Element
    {
        public Color Color { get; set; }
    }

    public class GroupType : ElementType
    {
    }

    public class Group : Element
    {
        internal Group(GroupType groupType, IList<ElementId> members)
        {
            GroupType = groupType;
            Members = members;
        }

        public GroupType GroupType { get; }

        internal IList<ElementId> Members { get; }

        public override string Name
        {
            get => GroupType.Name;
            set => GroupType.Name = value;
        }

        public IList<ElementId> GetMemberIds() => Members.ToList();

        internal override bool DependsOn(Element element) => element == GroupType || base.DependsOn(element);
    }

    public class Family : Element
    {
        internal Family(Category familyCategory)
        {
            FamilyCategory = familyCategory;
        }

        public Category FamilyCategory { get; }
    }

    public class FamilySymbol : ElementType
    {
        private bool _isActive;

        internal FamilySymbol(Family family, IList<Solid> solids)
        {
            Family = family;
            Category = family.FamilyCategory;
            Solids = solids;
        }

        public Family Family { get; }

        public string FamilyName => Family.Name;

        public bool IsActive => _isActive;

        internal IList<Solid> Solids { get; }

        public void Activate()
        {
            Document.EnsureModifiable();
            _isActive = true;
        }

        internal override bool DependsOn(Element element) => element == Family || base.DependsOn(element);
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(FamilySymbol symbol, XYZ location)
        {
            Symbol = symbol;
            Category = symbol.Category;
            Location = location;
        }

        public FamilySymbol Symbol { get; }

        internal XYZ Location { get; }

        internal override bool DependsOn(Element element) => element == Symbol || base.DependsOn(element);

        internal override GeometryElement GetGeometry() => new GeometryElement(new[]
        {
            new GeometryInstance(Symbol.Solids.Select(solid => solid.WithMaterial(Category.Material.Id)).ToList(), Transform.CreateTranslation(Location))
        });
    }

    /// <summary>
    /// A solid extruded from a closed profile in a family document.
    /// </summary>
    public class Extrusion : Element
    {
        internal Extrusion(Solid solid)
        {
            Solid = solid;
        }

        internal Solid Solid { get; }

        internal override GeometryElement GetGeometry() => new GeometryElement(new[] { Solid.WithMaterial(Category.Material.Id) });
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class TopographySurface : Element
    {
        private TopographySurface(IList<XYZ> points)
        {
            Points = points.ToList();
        }

        internal IList<XYZ> Points { get; }

        public IList<XYZ> GetPoints() => Points.ToList();

        internal override GeometryElement GetGeometry() =>
            new GeometryElement(new[] { new Mesh(Points, Triangulation.Delaunay(Points), Category.Material.Id) });

        public static TopographySurface Create(Document document, IList<XYZ> points)
        {
            if (points.Count < 3)
            {
                throw new Exceptions.ArgumentException("A topography surface needs at least three points.");
            }

            return document.AddElement(new TopographySurface(points)
            {
                Category = document.Settings.Categories.Get(BuiltInCategory.OST_Topography)
            });
        }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>
    /// Only NonStructural is defined here, whereas Revit also has Beam, Brace, Column, Footing and
    /// UnknownFraming.
    /// </summary>
    public enum StructuralType
    {
        NonStructural
    }
}
