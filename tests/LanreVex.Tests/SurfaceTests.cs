/*
 * Checks the surface model without a server or Revit. The first test deserializes the sample JSON
 * and triangulates its grid. The second drapes polylines and buildings over a tilted plane through
 * Normalization. The plane's height function is known, so each draped point can be compared with
 * an exact value.
 */
using System;
using System.IO;
using System.Linq;
using LanreVex.CommonLibrary.WebAPI.Surface;
using Newtonsoft.Json;
using Xunit;

namespace LanreVex.Tests
{
    public class SurfaceTests
    {
        [Fact]
        public void ServerSurfaceIsReadAndItsGridTriangulated()
        {
            string json = File.ReadAllText(Path.Combine(ApiServer.RepositoryRoot, "stubs", "LanreVexApiServer", "data", "sample-surface.json"));

            Surface surface = JsonConvert.DeserializeObject<Surface>(json);
            var triangles = surface.GetTriangles().ToList();

            // 4 meshes per side means 5 x 5 = 25 grid points; the altitude of 100 is the datum
            // that the Revit tests subtract.
            Assert.Equal((4, 25, 48.8584, 100.0), (surface.MeshCount, surface.Meshes.Length, surface.Coordinate.Latitude, surface.Coordinate.Altitude));
            Assert.Equal(3, surface.Buildings[0].NumberOfFloors);
            Assert.Equal(3, surface.Polylines[0].Length);
            // There are two triangles per cell of the 4 x 4 grid, 32 in all.
            Assert.Equal(2 * 4 * 4, triangles.Count);
            // Sorting each triangle's indices makes an order-free key, so a triangle listed twice
            // in any order would reduce the distinct count.
            Assert.Equal(triangles.Count, triangles.Select(t => string.Join(",", t.OrderBy(i => i))).Distinct().Count());
            Assert.All(triangles, triangle =>
            {
                var points = triangle.Select(index => surface.Meshes[index]).ToArray();
                // The cross product gives the signed area; -50 means each triangle covers half of
                // a 10 x 10 m cell and winds clockwise.
                double area = ((points[1].X - points[0].X) * (points[2].Y - points[0].Y) - (points[2].X - points[0].X) * (points[1].Y - points[0].Y)) / 2;
                Assert.Equal(-50, area);
            });
        }

        [Fact]
        public void PolylinesAndBuildingsAreDrapedOverTheTerrain()
        {
            Surface surface = PlaneSurface();
            surface.Polylines = new[]
            {
                new[] { new SurfacePoint(5, 5, 0), new SurfacePoint(25, 15, 0) },
                new[] { new SurfacePoint(5, 5, 0), new SurfacePoint(35, 35, 0) }
            };
            surface.Buildings = new[]
            {
                new Building { Vertices = new[] { new SurfacePoint(12, 22, 0), new SurfacePoint(18, 22, 0), new SurfacePoint(12, 22, 0) } },
                new Building { Vertices = new[] { new SurfacePoint(35, 35, 0), new SurfacePoint(45, 35, 0), new SurfacePoint(35, 35, 0) } },
                new Building { Vertices = new[] { new SurfacePoint(50, 50, 0), new SurfacePoint(60, 50, 0) } }
            };

            var normalization = new Normalization();
            Surface normalized = normalization.GetNormalizedSurface(surface);
            // A second surface, of another grid and on flat ground at 0 m, with a building partly off it.
            Surface flat = PlaneSurface(2, 20, (x, y) => 0);
            flat.Buildings = new[] { new Building { Vertices = new[] { new SurfacePoint(30, 30, 5), new SurfacePoint(50, 30, 5), new SurfacePoint(30, 30, 5) } } };
            Surface normalizedFlat = normalization.GetNormalizedSurface(flat);

            SurfacePoint[] polyline = normalized.Polylines[0];
            Assert.All(polyline, point => Assert.Equal(Height(point.X, point.Y), point.Z, 6));
            // The line from (5, 5) to (25, 15) has slope 1/2, so it crosses the grid line x = 20
            // at y = 12.5 and x = 15 at y = 10; points are expected at these crossings.
            Assert.Contains(polyline, point => Math.Abs(point.X - 20) < 1e-9 && Math.Abs(point.Y - 12.5) < 1e-9);
            Assert.Contains(polyline, point => Math.Abs(point.X - 15) < 1e-9 && Math.Abs(point.Y - 10) < 1e-9);
            SurfacePoint[] throughVertices = normalized.Polylines[1];
            // The diagonal from (5, 5) to (35, 35) is y = x, so every point must keep X equal to
            // Y.
            Assert.All(throughVertices, point => Assert.Equal((point.X, Height(point.X, point.Y)), (point.Y, point.Z)));
            // Its distinct X values are expected to be the two ends plus every 5 m between them.
            Assert.Equal(new double[] { 5, 10, 15, 20, 25, 30, 35 }, throughVertices.Select(point => point.X).Distinct());
            Assert.All(normalized.Buildings[0].Vertices, point => Assert.Equal(Height(point.X, point.Y), point.Z, 6));
            // The second building reaches x = 45, past the 40 m grid, and all its vertices take
            // Height(35, 35) = 100 + 7 + 3.5 = 110.5.
            Assert.All(normalized.Buildings[1].Vertices, point => Assert.Equal(Height(35, 35), point.Z, 6));
            // A building lying wholly off the grid gets Z 100.
            Assert.All(normalized.Buildings[2].Vertices, point => Assert.Equal(100, point.Z));
            // The input surface's buildings still have Z 0, so normalizing leaves them unchanged.
            Assert.All(surface.Buildings.SelectMany(building => building.Vertices), point => Assert.Equal(0, point.Z));
            // The flat grid spans 0 to 40 m with 20 m cells; its building, partly off that grid,
            // stays at ground height 0, not at its own Z of 5.
            Assert.All(normalizedFlat.Buildings[0].Vertices, point => Assert.Equal(0, point.Z));
        }

        /// <summary>
        /// The tilted plane is 100 m at the origin and rises 0.2 m per metre east and 0.1 m per
        /// metre north.
        /// </summary>
        private static double Height(double x, double y) => 100 + 0.2 * x + 0.1 * y;

        private static Surface PlaneSurface(int meshCount = 4, double step = 10, Func<double, double, double> height = null)
        {
            // Points are row-major: index i sits at column i % side and row i / side, so with a
            // step of 10, i = 6 is (10, 10).
            int side = meshCount + 1;
            height = height ?? Height;

            return new Surface
            {
                MeshCount = meshCount,
                BuildingInfo = true,
                Coordinate = new Coordinate(),
                BoundingBoxes = new BoundingBox(),
                Meshes = Enumerable.Range(0, side * side).Select(i => new SurfacePoint(i % side * step, i / side * step, height(i % side * step, i / side * step))).ToArray()
            };
        }
    }
}
