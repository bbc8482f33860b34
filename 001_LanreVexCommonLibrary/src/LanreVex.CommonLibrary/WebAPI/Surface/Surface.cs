/*
 * Holds one surface as read from JSON: a grid of mesh points with its extent and location, plus
 * optional polylines and building outlines. GetTriangles lists the mesh as triangles of point
 * indexes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LanreVex.CommonLibrary.WebAPI.Surface
{
    /// <summary>
    /// Represents building surface model
    /// </summary>
    public class Surface
    {
        /// <summary>
        /// Width
        /// </summary>
        [JsonProperty("Width")]
        public double Width { get; set; }

        /// <summary>
        /// Height
        /// </summary>
        [JsonProperty("Height")]
        public double Height { get; set; }

        /// <summary>
        /// Number of points
        /// </summary>
        [JsonProperty("MeshCount")]
        public int MeshCount { get; set; }

        /// <summary>
        /// Coordinate of surface
        /// </summary>
        [JsonProperty("Coordinate")]
        public Coordinate Coordinate { get; set; }

        /// <summary>
        /// Is surface estimated for buildings
        /// </summary>
        [JsonProperty("BuildingInfo")]
        public bool BuildingInfo { get; set; }

        /// <summary>
        /// Coordinates of surface
        /// </summary>
        [JsonProperty("BoundingBox")]
        public BoundingBox BoundingBoxes { get; set; }

        /// <summary>
        /// Points of surface
        /// </summary>
        [JsonProperty("Mesh")]
        public SurfacePoint[] Meshes { get; set; }

        /// <summary>
        /// Points of polylines
        /// </summary>
        [JsonProperty("Polylines")]
        public SurfacePoint[][] Polylines { get; set; }

        /// <summary>
        /// Normalization copies and reads this array only when BuildingInfo is true.
        /// </summary>
        [JsonProperty("Buildings")]
        public Building[] Buildings { get; set; }

        /// <summary>
        /// Lazily yields up to two index triples per i from 0 to MeshCount and j below MeshCount,
        /// with MeshCount as the row stride. The first triple is left out where j = i − 1 and the
        /// second where j = i. With MeshCount 2: i 0, j 0 yields only {1, 0, 3}; i 0, j 1 yields
        /// {2, 1, 4} and {1, 3, 4}.
        /// </summary>
        public IEnumerable<int[]> GetTriangles()
        {
            for (int i = 0; i <= MeshCount; i++)
            {
                for (int j = 0; j < MeshCount; j++)
                {
                    if (j != i - 1)
                    {
                        int first = j + 1 + MeshCount * i;
                        int second = j + MeshCount * i;
                        int third = j + 1 + i * MeshCount + MeshCount;

                        yield return new[] { first, second, third };
                    }

                    if (j != i)
                    {
                        int first = j + MeshCount * i;
                        int second = j + i * MeshCount + MeshCount;
                        int third = j + i * MeshCount + MeshCount + 1;

                        yield return new[] { first, second, third };
                    }
                }
            }
        }
    }
}
