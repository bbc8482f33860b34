using Newtonsoft.Json;

namespace LanreVex.CommonLibrary.WebAPI.Surface
{
    /// <summary>
    /// Location coordinates and height
    /// </summary>
    public class Coordinate
    {
        /// <summary>
        /// Latitude
        /// </summary>
        [JsonProperty("Latitude")]
        public double Latitude { get; set; }

        /// <summary>
        /// Longitude
        /// </summary>
        [JsonProperty("Longitude")]
        public double Longitude { get; set; }

        /// <summary>
        /// Altitude
        /// </summary>
        [JsonProperty("Altitude")]
        public double Altitude { get; set; }
    }
}
