using Newtonsoft.Json;

namespace LanreVex.CommonLibrary.WebAPI.Surface
{
    /// <summary>
    /// Coordinates of border surface
    /// </summary>
    public class BoundingBox
    {
        /// <summary>
        /// Latitude of north border
        /// </summary>
       [JsonProperty("North")]
        public double North { get; set; }

        /// <summary>
        /// Latitude of south border
        /// </summary>
        [JsonProperty("South")]
        public double South { get; set; }

        /// <summary>
        /// Longitude  of west border
        /// </summary>
        [JsonProperty("West")]
        public double West { get; set; }

        /// <summary>
        /// Longitude of ease border
        /// </summary>
        [JsonProperty("East")]
        public double East { get; set; }
    }
}
