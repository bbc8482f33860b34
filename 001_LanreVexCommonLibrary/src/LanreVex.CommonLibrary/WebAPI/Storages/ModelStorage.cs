using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace LanreVex.CommonLibrary.WebAPI.Storages
{
    /// <summary>
    /// The models of the user on the API service.
    /// </summary>
    public class ModelStorage
    {
        internal ModelStorage()
        {
        }

        /// <summary>
        /// Uploads a model file with its name and coordinates.
        /// </summary>
        /// <param name="filePath">Path of the .gltf or .glb file.</param>
        /// <param name="name">Name of the model.</param>
        /// <param name="latitude">Latitude of the model.</param>
        /// <param name="longitude">Longitude of the model.</param>
        /// <returns>The path of the model's view on the site.</returns>
        public async Task<string> UploadModelAsync(string filePath, string name, double latitude, double longitude)
        {
            using (var content = new MultipartFormDataContent())
            using (FileStream file = File.OpenRead(filePath))
            {
                content.Add(new StringContent(name), "Name");
                content.Add(new StringContent(latitude.ToString(CultureInfo.InvariantCulture)), "Latitude");
                content.Add(new StringContent(longitude.ToString(CultureInfo.InvariantCulture)), "Longitude");
                content.Add(new StreamContent(file), "File", Path.GetFileName(filePath));

                JObject answer = await ApiConnection.SendAsync<JObject>(HttpMethod.Post, "models", content).ConfigureAwait(false);

                return answer["ViewPath"].Value<string>();
            }
        }
    }
}
