using Newtonsoft.Json;

namespace LanreVex.CommonLibrary.WebAPI.Surface
{
    /// <summary>
    /// Represents information about a building on the surface
    /// </summary>
	public struct Building
	{
        /// <summary>
        /// The id of the building
        /// </summary>
        [JsonProperty("Id")]
        public int Id { get; set; }

        /// <summary>
        /// Number of floors in the building
        /// </summary>
        [JsonProperty("NumberOfFloors")]
        public int NumberOfFloors { get; set; }

        /// <summary>
        /// The name of the building
        /// </summary>
        [JsonProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Height of the building
        /// </summary>
        [JsonProperty("TotalBuildingHeight")]
        public double TotalBuildingHeight { get; set; }

        /// <summary>
        /// Coordinates of points building
        /// </summary>
        [JsonProperty("Vertices")]
        public SurfacePoint[] Vertices { get; set; }
    }
}
