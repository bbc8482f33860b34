/*
 * Lays polylines and building outlines onto a gridded mesh by giving each point a height
 * interpolated from that mesh. GetNormalizedSurface first copies the input through CloneSurface
 * and then works only on that copy in _surface, so the caller's arrays stay as they were. A
 * point's grid cell is found by index arithmetic from Meshes[0] and a cell size, and each cell is
 * split by its diagonal into two triangles for linear interpolation. Polylines are also densified:
 * each crossing of a cell edge or diagonal becomes a new vertex, so the line follows the mesh's
 * folds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanreVex.CommonLibrary.WebAPI.Surface
{
    public class Normalization
    {
        /// <summary>
        /// Working copy; CloneSurface replaces it on each call, so a surface returned earlier is
        /// not changed by later calls.
        /// </summary>
        private Surface _surface;
        /// <summary>
        /// Mesh extents, computed from the mesh on first read and cleared by CloneSurface so that a
        /// new surface never reuses the previous one's values.
        /// </summary>
        private double? _stepByX;
        private double? _stepByY;
        private double? _maxSurfaceX;
        private double? _maxSurfaceY;
        private double? _minSurfaceX;
        private double? _minSurfaceY;

        public Normalization()
        {
            _surface = new Surface();
        }

        /// <summary>
        /// Cell size along X: the mesh's X span split into MeshCount cells, e.g. X from 0 to 8 with
        /// MeshCount 4 gives 2.
        /// </summary>
        private double StepByX
        {
            get
            {
                if (_stepByX == null)
                {
                    double max = _surface.Meshes.Max(point => point.X);
                    double min = _surface.Meshes.Min(point => point.X);
                    _stepByX = Math.Abs(max - min) / _surface.MeshCount;
                }

                return (double)_stepByX;
            }
        }

        private double StepByY
        {
            get
            {
                if (_stepByY == null)
                {
                    double max = _surface.Meshes.Max(point => point.Y);
                    double min = _surface.Meshes.Min(point => point.Y);
                    _stepByY = Math.Abs(max - min) / _surface.MeshCount;
                }

                return (double)_stepByY;
            }
        }

        private double MaxSurfaceX
        {
            get
            {
                if (_maxSurfaceX == null)
                {
                    _maxSurfaceX = _surface.Meshes.Max(point => point.X);
                }

                return (double)_maxSurfaceX;
            }
        }

        private double MaxSurfaceY
        {
            get
            {
                if (_maxSurfaceY == null)
                {
                    _maxSurfaceY = _surface.Meshes.Max(point => point.Y);
                }

                return (double)_maxSurfaceY;
            }
        }

        private double MinSurfaceX
        {
            get
            {
                if (_minSurfaceX == null)
                {
                    _minSurfaceX = _surface.Meshes.Min(point => point.X);
                }

                return (double)_minSurfaceX;
            }
        }

        private double MinSurfaceY
        {
            get
            {
                if (_minSurfaceY == null)
                {
                    _minSurfaceY = _surface.Meshes.Min(point => point.Y);
                }

                return (double)_minSurfaceY;
            }
        }

        /// <summary>
        /// BoundingBox and Coordinate get new objects, and the mesh array is cloned point by point
        /// since SurfacePoint is a struct. Polylines get only a new outer array; sharing the inner
        /// arrays works because GetNormalizedPolyline builds new ones rather than writing into
        /// them.
        /// </summary>
        public void CloneSurface(Surface surface)
        {
            _surface = new Surface();
            _stepByX = _stepByY = _maxSurfaceX = _maxSurfaceY = _minSurfaceX = _minSurfaceY = null;
            _surface.Width = surface.Width;
            _surface.Height = surface.Height;
            _surface.MeshCount = surface.MeshCount;
            _surface.BuildingInfo = surface.BuildingInfo;

            _surface.BoundingBoxes = new BoundingBox()
            {
                East = surface.BoundingBoxes.East,
                North = surface.BoundingBoxes.North,
                South = surface.BoundingBoxes.South,
                West = surface.BoundingBoxes.West
            };

            _surface.Coordinate = new Coordinate()
            {
                Latitude = surface.Coordinate.Latitude,
                Longitude = surface.Coordinate.Longitude,
                Altitude = surface.Coordinate.Altitude
            };

            _surface.Meshes = surface.Meshes.Clone() as SurfacePoint[];
            // A null or empty Polylines array leaves the copy's Polylines null.
            if (surface.Polylines?.Length > 0)
                _surface.Polylines = surface.Polylines.Clone() as SurfacePoint[][];
            if (surface.BuildingInfo)
                _surface.Buildings = surface.Buildings.Select(building =>
                {
                    // A building is copied with its array of vertices: normalizing it leaves the caller's as they were.
                    building.Vertices = building.Vertices.Clone() as SurfacePoint[];
                    return building;
                }).ToArray();
        }

        /// <summary>
        /// Only polylines and, when BuildingInfo is set, building vertices change; the mesh is
        /// returned as copied.
        /// </summary>
        public Surface GetNormalizedSurface(Surface surface)
        {
            CloneSurface(surface);
            if (_surface.Polylines?.Length > 0)
            {
                var normalizedPolylines = new List<SurfacePoint[]>();
                foreach (var polyline in _surface.Polylines)
                {
                    normalizedPolylines.Add(GetNormalizedPolyline(polyline));
                }
                _surface.Polylines = normalizedPolylines.ToArray();
            }

            if (_surface.BuildingInfo)
                NormalizeBuildings();

            return _surface;
        }

        /// <summary>
        /// Two segments meet when each one's ends lie on opposite sides of the other, or when a
        /// collinear end falls within the other's extent, so touching at an end also counts.
        /// </summary>
        private bool IsIntersect(SurfacePoint firstLineStart, SurfacePoint firstLineEnd, SurfacePoint secondLineStart, SurfacePoint secondLineEnd)
        {
            int one = Orientation(firstLineStart, firstLineEnd, secondLineStart);
            int two = Orientation(firstLineStart, firstLineEnd, secondLineEnd);
            int three = Orientation(secondLineStart, secondLineEnd, firstLineStart);
            int four = Orientation(secondLineStart, secondLineEnd, firstLineEnd);

            if (one != two && three != four)
                return true;

            if (one == 0 && OnSegment(firstLineStart, secondLineStart, firstLineEnd))
                return true;
            if (two == 0 && OnSegment(firstLineStart, secondLineEnd, firstLineEnd))
                return true;
            if (three == 0 && OnSegment(secondLineStart, firstLineStart, secondLineEnd))
                return true;
            if (four == 0 && OnSegment(secondLineStart, firstLineEnd, secondLineEnd))
                return true;

            return false;
        }

        /// <summary>
        /// Cell corners come in the order of GetIndexesOfMeshesNearThePoint; the diagonal 0–2
        /// splits the cell into triangles 0-1-2 and 0-2-3. The line from corner 0 through the point
        /// is cut against edge 1-2, and if the hit lies within that edge the point is in the first
        /// triangle, otherwise edge 2-3 is used.
        /// </summary>
        private SurfacePoint GetNormalizedTopPoint(SurfacePoint topPoint, SurfacePoint[] bBox)
        {
            var pointOfIntersection = PointOfIntersection(bBox[1], bBox[2], bBox[0], topPoint);
            double zDistance;
            if (IsIntersect(bBox[0], pointOfIntersection, bBox[1], bBox[2]))
            {
                // The hit point's Z was already interpolated along the edge, so interpolating
                // again from corner 0 to it gives a linear interpolation over the triangle.
                zDistance = FindZCoordinateForIntersection(bBox[0], pointOfIntersection, topPoint);
                return new SurfacePoint(topPoint.X, topPoint.Y, zDistance);
            }

            pointOfIntersection = PointOfIntersection(bBox[2], bBox[3], bBox[0], topPoint);
            zDistance = FindZCoordinateForIntersection(bBox[0], pointOfIntersection, topPoint);
            return new SurfacePoint(topPoint.X, topPoint.Y, zDistance);
        }

        /// <summary>
        /// Solves both lines, written as a·x + b·y = c, by Cramer's rule with value as the
        /// determinant. Example: (0,0)–(2,2) against (0,2)–(2,0) gives value −8 and x = y = 1. Z is
        /// interpolated along the first line only, so every call here passes the mesh edge or
        /// diagonal first.
        /// </summary>
        private SurfacePoint PointOfIntersection(SurfacePoint firstLineStart, SurfacePoint firstLineEnd, SurfacePoint secondLineStart, SurfacePoint secondLineEnd)
        {
            double aOne = firstLineEnd.Y - firstLineStart.Y;
            double bOne = firstLineStart.X - firstLineEnd.X;
            double cOne = aOne * firstLineStart.X + bOne * firstLineStart.Y;

            double aTwo = secondLineEnd.Y - secondLineStart.Y;
            double bTwo = secondLineStart.X - secondLineEnd.X;
            double cTwo = aTwo * secondLineStart.X + bTwo * secondLineStart.Y;

            double value = aOne * bTwo - aTwo * bOne;
            double x = (bTwo * cOne - bOne * cTwo) / value;
            double y = (aOne * cTwo - aTwo * cOne) / value;

            double z = FindZCoordinateForIntersection(firstLineStart, firstLineEnd, new SurfacePoint(x, y, 0));

            return new SurfacePoint(x, y, z);
        }

        /// <summary>
        /// A building with no vertex strictly inside the mesh is laid flat at the lowest mesh
        /// height.
        /// </summary>
        private void NormalizeBuildings()
        {
            double minMeshZ = _surface.Meshes.Min(point => point.Z);
            for (int i = 0; i < _surface.Buildings.Length; i++)
            {
                if (IsBuildingOnSurface(_surface.Buildings[i]))
                {
                    _surface.Buildings[i] = GetNormalizedBuilding(_surface.Buildings[i]);
                }
                else
                {
                    for (int j = 0; j < _surface.Buildings[i].Vertices.Length; j++)
                    {
                        _surface.Buildings[i].Vertices[j].Z = minMeshZ;
                    }
                }
            }
        }

        /// <summary>
        /// If even one vertex is outside the mesh, the whole outline is set to the lowest
        /// interpolated height, e.g. heights 5 and 7 plus one outside vertex give all Z = 5. The
        /// struct is a copy, but Vertices is the same array as in _surface.
        /// </summary>
        private Building GetNormalizedBuilding(Building building)
        {
            bool anyIsUnderMesh = false;
            for (int i = 0; i < building.Vertices.Length; i++)
            {
                if (IsPointOnSurface(building.Vertices[i]))
                {
                    building.Vertices[i] = GetNormalizedBuildingPoint(building.Vertices[i]);
                }
                else
                {
                    // NaN keeps the outside vertex out of the minimum; callers reach here only
                    // with at least one inside vertex, so that minimum exists.
                    building.Vertices[i].Z = double.NaN;
                    anyIsUnderMesh = true;
                }
            }

            if (anyIsUnderMesh)
            {
                double minZ = building.Vertices.Where(point => !double.IsNaN(point.Z)).Min(point => point.Z);
                for (int i = 0; i < building.Vertices.Length; i++)
                {
                    building.Vertices[i].Z = minZ;
                }
            }

            return building;
        }

        private SurfacePoint GetNormalizedBuildingPoint(SurfacePoint point)
        {
            var nearestMeshIndexes = GetIndexesOfMeshesNearThePoint(point);
            var nearestMeshes = new SurfacePoint[]
            {
                _surface.Meshes[nearestMeshIndexes[0]],
                _surface.Meshes[nearestMeshIndexes[1]],
                _surface.Meshes[nearestMeshIndexes[2]],
                _surface.Meshes[nearestMeshIndexes[3]]
            };

            return GetNormalizedTopPoint(point, nearestMeshes);
        }

        /// <summary>
        /// Bounds are strict, so a point exactly on the mesh's outer edge counts as off the
        /// surface.
        /// </summary>
        private bool IsPointOnSurface(SurfacePoint point)
        {
            if (point.X < MaxSurfaceX && point.X > MinSurfaceX && point.Y < MaxSurfaceY && point.Y > MinSurfaceY)
                return true;
            return false;
        }

        private bool IsBuildingOnSurface(Building building)
        {
            foreach (var point in building.Vertices)
            {
                if (IsPointOnSurface(point))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only a bounding-rectangle test; IsIntersect calls it after Orientation found the three
        /// points collinear.
        /// </summary>
        private bool OnSegment(SurfacePoint p, SurfacePoint q, SurfacePoint r)
        {
            if (q.X <= Math.Max(p.X, r.X) && q.X >= Math.Min(p.X, r.X) &&
                q.Y <= Math.Max(p.Y, r.Y) && q.Y >= Math.Min(p.Y, r.Y))
                return true;

            return false;
        }

        /// <summary>
        /// Sign of the cross product of p→q and q→r: 0 when collinear within 1e-11, otherwise 1 or
        /// 2 for the two turning directions.
        /// </summary>
        private int Orientation(SurfacePoint p, SurfacePoint q, SurfacePoint r)
        {
            double result = (q.Y - p.Y) * (r.X - q.X) - (q.X - p.X) * (r.Y - q.Y);

            if (Math.Abs(result) < 1e-11)
                return 0;
            return (result > 0) ? 1 : 2;
        }

        /// <summary>
        /// Finds z coordinate of point of intersection
        /// </summary>
        /// <param name="meshLineStart">One of the ends of the line of the base surface</param>
        /// <param name="meshLineEnd">Second of the ends of the line of the base surface</param>
        /// <param name="pointOfIntersection">Point of intersection of two lines</param>
        /// <returns>Z coordinate of the point of intersection</returns>
        private double FindZCoordinateForIntersection(SurfacePoint meshLineStart, SurfacePoint meshLineEnd, SurfacePoint pointOfIntersection)
        {
            SurfacePoint higherPoint = meshLineStart;
            SurfacePoint lowerPoint = meshLineEnd;

            if (meshLineStart.Z < meshLineEnd.Z)
            {
                higherPoint = meshLineEnd;
                lowerPoint = meshLineStart;
            }

            double zDistance = lowerPoint.Z - higherPoint.Z;

            double distanceOne = Math.Sqrt(Math.Pow(pointOfIntersection.X - higherPoint.X, 2) + Math.Pow(pointOfIntersection.Y - higherPoint.Y, 2));

            double distanceTwo = Math.Sqrt(Math.Pow(lowerPoint.X - higherPoint.X, 2) + Math.Pow(lowerPoint.Y - higherPoint.Y, 2));


            // Example: higher end (0,0,10), lower (4,0,2), point (1,0): −8·1/4 + 10 = 8. Only
            // horizontal distances are used, so the point is taken to lie on the line through both
            // ends.
            return (zDistance * distanceOne / distanceTwo) + higherPoint.Z;

        }

        /// <summary>
        /// Each segment adds its start and its crossings but not its end, which starts the next
        /// segment; the polyline's last point is then projected alone, so a single-point polyline
        /// yields just that point.
        /// </summary>
        private SurfacePoint[] GetNormalizedPolyline(SurfacePoint[] polyline)
        {
            var normalizedPolyline = new List<SurfacePoint>();

            for (int i = 0; i < polyline.Length - 1; i++)
            {
                normalizedPolyline.AddRange(GetNormalizedLine(polyline[i], polyline[i + 1]));
            }

            var nearestMeshIndexes = GetIndexesOfMeshesNearThePoint(polyline.Last());
            var nearestMeshes = new SurfacePoint[]
            {
                _surface.Meshes[nearestMeshIndexes[0]],
                _surface.Meshes[nearestMeshIndexes[1]],
                _surface.Meshes[nearestMeshIndexes[2]],
                _surface.Meshes[nearestMeshIndexes[3]]
            };
            normalizedPolyline.Add(GetNormalizedTopPoint(polyline.Last(), nearestMeshes));

            return normalizedPolyline.ToArray();
        }

        /// <summary>
        /// Projects startPoint, then repeatedly adds the point where the segment leaves the current
        /// triangle and steps to the neighbouring cell, until no crossing lies before endPoint.
        /// </summary>
        private List<SurfacePoint> GetNormalizedLine(SurfacePoint startPoint, SurfacePoint endPoint)
        {
            var lineTopPoints = new List<SurfacePoint>();
            var nearestMeshIndexes = GetIndexesOfMeshesNearThePoint(startPoint);
            var nearestMeshes = new SurfacePoint[]
            {
                _surface.Meshes[nearestMeshIndexes[0]],
                _surface.Meshes[nearestMeshIndexes[1]],
                _surface.Meshes[nearestMeshIndexes[2]],
                _surface.Meshes[nearestMeshIndexes[3]]
            };
            
            var normPoint = GetNormalizedTopPoint(startPoint, nearestMeshes);
            lineTopPoints.Add(normPoint);

            // Last kind of crossing, so the edge just crossed is not found again from the new
            // cell's side.
            Orientations? currentOrientation = null;
            while (true)
            {
                if (nearestMeshes.Any(corner => IsSamePoint(corner, lineTopPoints.Last())))
                {
                    // From a corner, go on in the cell that the rest of the line lies in.
                    var lastPoint = lineTopPoints.Last();
                    nearestMeshIndexes = GetIndexesOfMeshesNearThePoint(new SurfacePoint(lastPoint.X + (endPoint.X - lastPoint.X) * 1e-6,
                                                                                         lastPoint.Y + (endPoint.Y - lastPoint.Y) * 1e-6, 0));
                    nearestMeshes = nearestMeshIndexes.Select(index => _surface.Meshes[index]).ToArray();
                }

                // Null means the segment ends inside the current cell.
                var pointOfIntersection = GetNextPointOfIntersection(lineTopPoints.Last(), endPoint, nearestMeshes, ref currentOrientation);
                if (pointOfIntersection == null)
                    break;

                lineTopPoints.Add(pointOfIntersection.Value);

                // A diagonal crossing only switches triangles within the cell; an edge crossing
                // moves all four corners to the neighbour on that side.
                if (currentOrientation != Orientations.Diagonal)
                {
                    SetNextBoundingBoxIndexes(nearestMeshIndexes, currentOrientation);
                    nearestMeshes[0] = _surface.Meshes[nearestMeshIndexes[0]];
                    nearestMeshes[1] = _surface.Meshes[nearestMeshIndexes[1]];
                    nearestMeshes[2] = _surface.Meshes[nearestMeshIndexes[2]];
                    nearestMeshes[3] = _surface.Meshes[nearestMeshIndexes[3]];
                }
            }

            return lineTopPoints;
        }

        /// <summary>
        /// Tries the diagonal, then the four edges, and takes the first crossing. nextOrientation
        /// both excludes the edge shared with the previous cell (after leaving by Left, the new
        /// cell's Right edge is the same line) and receives the new direction.
        /// </summary>
        private SurfacePoint? GetNextPointOfIntersection(SurfacePoint lastPoint, SurfacePoint endPoint, SurfacePoint[] box, ref Orientations? nextOrientation)
        {
            // An edge that starts or ends at the last point is not crossed there again.
            bool Crosses(SurfacePoint edgeStart, SurfacePoint edgeEnd) => IsIntersect(edgeStart, edgeEnd, lastPoint, endPoint) &&
                                                                         !IsSamePoint(edgeStart, lastPoint) && !IsSamePoint(edgeEnd, lastPoint);

            SurfacePoint? point = null;
            if (Crosses(box[0], box[2]) && nextOrientation != Orientations.Diagonal)
            {
                point = PointOfIntersection(box[0], box[2], lastPoint, endPoint);
                nextOrientation = Orientations.Diagonal;
            }
            else if (Crosses(box[0], box[1]) && nextOrientation != Orientations.Right)
            {
                point = PointOfIntersection(box[0], box[1], lastPoint, endPoint);
                nextOrientation = Orientations.Left;
            }
            else if (Crosses(box[1], box[2]) && nextOrientation != Orientations.Bottom)
            {
                point = PointOfIntersection(box[1], box[2], lastPoint, endPoint);
                nextOrientation = Orientations.Top;
            }
            else if (Crosses(box[2], box[3]) && nextOrientation != Orientations.Left)
            {
                point = PointOfIntersection(box[2], box[3], lastPoint, endPoint);
                nextOrientation = Orientations.Right;
            }
            else if (Crosses(box[3], box[0]) && nextOrientation != Orientations.Top)
            {
                point = PointOfIntersection(box[0], box[3], lastPoint, endPoint);
                nextOrientation = Orientations.Bottom;
            }

            return point;
        }

        /// <summary>
        /// Compares X and Y only, with a looser tolerance than SurfacePoint.Equals, so intersection
        /// results still match mesh corners despite rounding.
        /// </summary>
        private bool IsSamePoint(SurfacePoint first, SurfacePoint second)
        {
            return Math.Abs(first.X - second.X) < 1e-9 && Math.Abs(first.Y - second.Y) < 1e-9;
        }

        /// <summary>
        /// A column step moves indexes by 1 and a row step by MeshCount + 1, the number of points
        /// per mesh row; the final else is Bottom.
        /// </summary>
        private void SetNextBoundingBoxIndexes(int[] box, Orientations? orientation)
        {
            int step;
            if (orientation == Orientations.Right)
            {
                step = 1;
            }
            else if (orientation == Orientations.Top)
            {
                step = -_surface.MeshCount - 1;
            }
            else if (orientation == Orientations.Left)
            {
                step = -1;
            }
            else
            {
                step = _surface.MeshCount + 1;
            }

            box[0] += step;
            box[1] += step;
            box[2] += step;
            box[3] += step;
        }

        /// <summary>
        /// Cell index is the distance from Meshes[0] divided by the cell size, truncated. Corners
        /// return as [row+1,col], [row,col], [row,col+1], [row+1,col+1]. Example: MeshCount 4,
        /// steps 2, point 5 along X and 3 along Y gives column 2, row 1, base 1·5 + 2 = 7, corners
        /// 12, 7, 8, 13.
        /// </summary>
        private int[] GetIndexesOfMeshesNearThePoint(SurfacePoint pointOfLine)
        {
            double dxFromZero = Math.Abs(_surface.Meshes[0].X - pointOfLine.X);
            double dyFromZero = Math.Abs(_surface.Meshes[0].Y - pointOfLine.Y);

            int squareNumberInX = (int)Math.Abs(dxFromZero / StepByX);
            int squareNumberInY = ((int)Math.Abs(dyFromZero / StepByY)) * (_surface.MeshCount + 1) + squareNumberInX;

            return new[] { squareNumberInY + _surface.MeshCount + 1, squareNumberInY, squareNumberInY + 1, squareNumberInY + _surface.MeshCount + 2 };
        }
    }
}
