// Stand-in for Autodesk Revit (a CAD system that is not rebuilt): the factories that create elements.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class Document
    {
        private readonly DB.Document _document;
        private int _groupTypes;

        internal Document(DB.Document document)
        {
            _document = document;
        }

        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
        {
            Plane plane = sketchPlane.GetPlane();

            if (!plane.Contains(geometryCurve.GetEndPoint(0)) || !plane.Contains(geometryCurve.GetEndPoint(1)))
            {
                throw new Exceptions.ArgumentException("Curve must be in the plane.");
            }

            return _document.AddElement(new ModelCurve
            {
                GeometryCurve = geometryCurve,
                Category = _document.Settings.Categories.Get(BuiltInCategory.OST_Lines)
            });
        }

        public Group NewGroup(ICollection<ElementId> elementIds)
        {
            if (elementIds.Count == 0 || elementIds.Any(id => _document.GetElement(id) == null))
            {
                throw new Exceptions.ArgumentException("A group is made of elements of the document.");
            }

            var groupType = _document.AddElement(new GroupType());
            groupType.Name = "Group " + ++_groupTypes;

            return _document.AddElement(new Group(groupType, elementIds.ToList())
            {
                Category = _document.Settings.Categories.Get(BuiltInCategory.OST_IOSModelGroups)
            });
        }

        /// <summary>
        /// structuralType is ignored here, whereas Revit takes it into account when it places the
        /// instance.
        /// </summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType)
        {
            if (!symbol.IsActive)
            {
                throw new Exceptions.ArgumentException("The symbol is not active.");
            }

            return _document.AddElement(new FamilyInstance(symbol, location));
        }
    }

    public class FamilyItemFactory
    {
        private readonly DB.Document _document;

        internal FamilyItemFactory(DB.Document document)
        {
            _document = document;
        }

        /// <summary>
        /// Extrudes the closed profile loops, which lie in the sketch plane, along its normal.
        /// </summary>
        /// <returns>The extrusion, or null when a loop is not closed or not in the sketch plane.</returns>
        public Extrusion NewExtrusion(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double end)
        {
            // isSolid is ignored, so this stub always makes a solid where Revit makes a void form
            // when it is false; a bad profile also gives null here, whereas Revit throws.
            Plane plane = sketchPlane.GetPlane();
            var loops = new List<List<XYZ>>();

            foreach (CurveArray loop in profile)
            {
                List<XYZ> points = loop.Select(curve => curve.GetEndPoint(0)).ToList();
                bool isClosed = loop.Size > 2 && loop.Zip(loop.Skip(1).Concat(new[] { loop[0] }),
                    (curve, next) => curve.GetEndPoint(1).DistanceTo(next.GetEndPoint(0)) < 1e-6).All(joined => joined);

                if (!isClosed || !points.All(plane.Contains))
                {
                    return null;
                }

                loops.Add(points);
            }

            return _document.AddElement(new Extrusion(new Solid(loops, plane.Normal * end))
            {
                Category = _document.Settings.Categories.Get(BuiltInCategory.OST_GenericModel)
            });
        }
    }

    public class Application
    {
        internal Application()
        {
        }

        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
    }
}
