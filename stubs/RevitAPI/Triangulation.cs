// Stand-in for Autodesk Revit (a CAD system that is not rebuilt): how it triangulates planar faces and
// topography points, written for the stand-in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    internal static class Triangulation
    {
        /// <summary>
        /// Triangulates a simple planar polygon by cutting off its ears.
        /// </summary>
        internal static List<uint[]> EarClipping(IList<XYZ> polygon)
        {
            // Newell's normal tells the plane's dominant axis and the polygon's winding.
            var normal = XYZ.Zero;

            for (int i = 0; i < polygon.Count; i++)
            {
                XYZ current = polygon[i], next = polygon[(i + 1) % polygon.Count];
                normal += new XYZ((current.Y - next.Y) * (current.Z + next.Z), (current.Z - next.Z) * (current.X + next.X),
                                  (current.X - next.X) * (current.Y + next.Y));
            }

            Func<XYZ, (double, double)> project =
                Math.Abs(normal.Z) >= Math.Abs(normal.X) && Math.Abs(normal.Z) >= Math.Abs(normal.Y) ? point => (point.X, point.Y)
                : Math.Abs(normal.X) >= Math.Abs(normal.Y) ? (Func<XYZ, (double, double)>)(point => (point.Y, point.Z))
                : point => (point.Z, point.X);
            double winding = Math.Abs(normal.Z) >= Math.Abs(normal.X) && Math.Abs(normal.Z) >= Math.Abs(normal.Y) ? normal.Z
                : Math.Abs(normal.X) >= Math.Abs(normal.Y) ? normal.X : normal.Y;
            var points = polygon.Select(project).ToList();
            var remaining = Enumerable.Range(0, polygon.Count).ToList();
            var triangles = new List<uint[]>();

            while (remaining.Count > 3)
            {
                int ear = Enumerable.Range(0, remaining.Count).Where(i => IsEar(points, remaining, i, winding)).DefaultIfEmpty(-1).First();

                if (ear < 0)
                {
                    break;
                }

                triangles.Add(Triangle(remaining, ear));
                remaining.RemoveAt(ear);
            }

            for (int i = 1; i + 1 < remaining.Count; i++)
            {
                triangles.Add(new[] { (uint)remaining[0], (uint)remaining[i], (uint)remaining[i + 1] });
            }

            return triangles;
        }

        /// <summary>
        /// Triangulates points seen from above (Bowyer-Watson Delaunay triangulation).
        /// </summary>
        internal static List<uint[]> Delaunay(IList<XYZ> points)
        {
            double minX = points.Min(p => p.X), minY = points.Min(p => p.Y);
            double size = Math.Max(points.Max(p => p.X) - minX, points.Max(p => p.Y) - minY) + 1;
            var vertices = points.Select(p => (p.X, p.Y)).ToList();
            vertices.Add((minX - 10 * size, minY - 10 * size));
            vertices.Add((minX + 20 * size, minY - 10 * size));
            vertices.Add((minX - 10 * size, minY + 20 * size));
            var triangles = new List<int[]> { new[] { points.Count, points.Count + 1, points.Count + 2 } };

            for (int point = 0; point < points.Count; point++)
            {
                var bad = triangles.Where(triangle => InCircumcircle(vertices, triangle, vertices[point])).ToList();
                var edges = bad.SelectMany(triangle => new[] { (triangle[0], triangle[1]), (triangle[1], triangle[2]), (triangle[2], triangle[0]) })
                               .GroupBy(edge => (Math.Min(edge.Item1, edge.Item2), Math.Max(edge.Item1, edge.Item2)))
                               .Where(shared => shared.Count() == 1)
                               .Select(shared => shared.First());
                triangles.RemoveAll(bad.Contains);
                triangles.AddRange(edges.Select(edge => new[] { edge.Item1, edge.Item2, point }));
            }

            return triangles.Where(triangle => triangle.All(index => index < points.Count))
                            .Select(triangle => triangle.Select(index => (uint)index).ToArray())
                            .ToList();
        }

        private static bool IsEar(List<(double x, double y)> points, List<int> remaining, int index, double winding)
        {
            uint[] triangle = Triangle(remaining, index);
            var (a, b, c) = (points[(int)triangle[0]], points[(int)triangle[1]], points[(int)triangle[2]]);

            if (Cross(a, b, c) * winding <= 0)
            {
                return false;
            }

            return remaining.Where(other => !triangle.Contains((uint)other)).All(other =>
            {
                var p = points[other];
                return !(Cross(a, b, p) * winding > 0 && Cross(b, c, p) * winding > 0 && Cross(c, a, p) * winding > 0);
            });
        }

        private static uint[] Triangle(List<int> remaining, int index) => new[]
        {
            (uint)remaining[(index + remaining.Count - 1) % remaining.Count], (uint)remaining[index], (uint)remaining[(index + 1) % remaining.Count]
        };

        private static double Cross((double x, double y) a, (double x, double y) b, (double x, double y) c) =>
            (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);

        private static bool InCircumcircle(List<(double x, double y)> vertices, int[] triangle, (double x, double y) point)
        {
            var (a, b, c) = (vertices[triangle[0]], vertices[triangle[1]], vertices[triangle[2]]);

            if (Cross(a, b, c) < 0)
            {
                (b, c) = (c, b);
            }

            double ax = a.x - point.x, ay = a.y - point.y, bx = b.x - point.x, by = b.y - point.y, cx = c.x - point.x, cy = c.y - point.y;
            double determinant = (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay)
                               + (cx * cx + cy * cy) * (ax * by - bx * ay);

            return determinant > 1e-9;
        }
    }
}
