// Stand-in for Autodesk Revit (a CAD system that is not rebuilt): points, planes, curves and the solids
// of extrusions, in Revit's internal unit, the foot.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static XYZ Zero { get; } = new XYZ(0, 0, 0);

        public static XYZ BasisZ { get; } = new XYZ(0, 0, 1);

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public static XYZ operator +(XYZ left, XYZ right) => new XYZ(left.X + right.X, left.Y + right.Y, left.Z + right.Z);

        public static XYZ operator -(XYZ left, XYZ right) => new XYZ(left.X - right.X, left.Y - right.Y, left.Z - right.Z);

        public static XYZ operator *(XYZ point, double value) => new XYZ(point.X * value, point.Y * value, point.Z * value);

        public XYZ CrossProduct(XYZ source) => new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);

        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;

        public double GetLength() => Math.Sqrt(DotProduct(this));

        public double DistanceTo(XYZ source) => (this - source).GetLength();

        public XYZ Normalize() => this * (1 / GetLength());
    }

    public class Plane
    {
        private Plane(XYZ normal, XYZ origin)
        {
            Normal = normal;
            Origin = origin;
        }

        public XYZ Normal { get; }

        public XYZ Origin { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            if (normal.GetLength() < 1e-9)
            {
                throw new Exceptions.ArgumentException("The normal of a plane cannot be a zero vector.");
            }

            return new Plane(normal.Normalize(), origin);
        }

        internal bool Contains(XYZ point) => Math.Abs((point - Origin).DotProduct(Normal)) < 1e-6;
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
    }

    public class Line : Curve
    {
        /// <summary>
        /// Revit refuses curves shorter than its short curve tolerance.
        /// </summary>
        internal const double ShortCurveTolerance = 1.0 / 256;

        private readonly XYZ _start;
        private readonly XYZ _end;

        private Line(XYZ start, XYZ end)
        {
            _start = start;
            _end = end;
        }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1.DistanceTo(endpoint2) <= ShortCurveTolerance)
            {
                throw new Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            }

            return new Line(endpoint1, endpoint2);
        }

        /// <summary>
        /// Any index other than 0 gives the end point here, whereas Revit throws for an index that
        /// is not 0 or 1.
        /// </summary>
        public override XYZ GetEndPoint(int index) => index == 0 ? _start : _end;
    }

    public class CurveArray : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves = new List<Curve>();

        public int Size => _curves.Count;

        public Curve this[int index] => _curves[index];

        public void Append(Curve curve)
        {
            _curves.Add(curve);
        }

        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveArrArray : IEnumerable<CurveArray>
    {
        private readonly List<CurveArray> _loops = new List<CurveArray>();

        public void Append(CurveArray curves)
        {
            _loops.Add(curves);
        }

        public IEnumerator<CurveArray> GetEnumerator() => _loops.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Empty here: Revit's Options carries settings such as the detail level and the view, none of
    /// which exist in this stub.
    /// </summary>
    public class Options
    {
    }

    public abstract class GeometryObject
    {
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects)
        {
            _objects = objects.ToList();
        }

        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The geometry of a family symbol placed by an instance's transform.
    /// </summary>
    public class GeometryInstance : GeometryObject
    {
        private readonly IList<Solid> _symbolSolids;

        internal GeometryInstance(IList<Solid> symbolSolids, Transform transform)
        {
            _symbolSolids = symbolSolids;
            Transform = transform;
        }

        internal Transform Transform { get; }

        public GeometryElement GetInstanceGeometry() => new GeometryElement(_symbolSolids.Select(solid => solid.Transformed(Transform)));
    }

    /// <summary>
    /// Only translations exist here, so OfPoint adds Origin and OfVector returns the vector
    /// unchanged, whereas Revit's Transform also carries rotation and scale in its basis vectors.
    /// </summary>
    public class Transform
    {
        private Transform(XYZ origin)
        {
            Origin = origin;
        }

        public XYZ Origin { get; }

        public static Transform CreateTranslation(XYZ vector) => new Transform(vector);

        public XYZ OfPoint(XYZ point) => point + Origin;

        public XYZ OfVector(XYZ vector) => vector;
    }

    public class MeshTriangle
    {
        private readonly uint[] _indices;

        internal MeshTriangle(uint[] indices)
        {
            _indices = indices;
        }

        public uint get_Index(int index) => _indices[index];
    }

    /// <summary>
    /// Triangles over a list of vertices.
    /// </summary>
    public class Mesh : GeometryObject
    {
        private readonly List<uint[]> _triangles;

        internal Mesh(IList<XYZ> vertices, List<uint[]> triangles, ElementId materialElementId)
        {
            Vertices = vertices;
            _triangles = triangles;
            MaterialElementId = materialElementId;
        }

        public IList<XYZ> Vertices { get; }

        public int NumTriangles => _triangles.Count;

        public ElementId MaterialElementId { get; }

        public MeshTriangle get_Triangle(int index) => new MeshTriangle(_triangles[index]);
    }

    /// <summary>
    /// A planar face bounded by a polygon.
    /// </summary>
    public class Face : GeometryObject
    {
        private readonly IList<XYZ> _polygon;

        internal Face(IList<XYZ> polygon, ElementId materialElementId)
        {
            _polygon = polygon;
            MaterialElementId = materialElementId;
        }

        public ElementId MaterialElementId { get; }

        public Mesh Triangulate() => new Mesh(_polygon, Triangulation.EarClipping(_polygon), MaterialElementId);
    }

    /// <summary>
    /// A solid extruded along <see cref="Direction"/> from closed profile loops: its faces are the two caps
    /// of each loop and a side a profile edge.
    /// </summary>
    public class Solid : GeometryObject
    {
        internal Solid(List<List<XYZ>> profile, XYZ direction, ElementId materialElementId = null)
        {
            Profile = profile;
            Direction = direction;
            MaterialElementId = materialElementId ?? ElementId.InvalidElementId;
        }

        public IList<Face> Faces
        {
            get
            {
                var faces = new List<Face>();

                foreach (List<XYZ> loop in Profile)
                {
                    faces.Add(new Face(loop, MaterialElementId));
                    faces.Add(new Face(loop.Select(point => point + Direction).ToList(), MaterialElementId));
                    faces.AddRange(loop.Select((point, index) =>
                    {
                        XYZ next = loop[(index + 1) % loop.Count];
                        return new Face(new[] { point, next, next + Direction, point + Direction }, MaterialElementId);
                    }));
                }

                return faces;
            }
        }

        internal List<List<XYZ>> Profile { get; }

        internal XYZ Direction { get; }

        internal ElementId MaterialElementId { get; }

        internal Solid Transformed(Transform transform) => new Solid(
            Profile.Select(loop => loop.Select(transform.OfPoint).ToList()).ToList(), transform.OfVector(Direction), MaterialElementId);

        internal Solid WithMaterial(ElementId materialElementId) => new Solid(Profile, Direction, materialElementId);
    }
}
