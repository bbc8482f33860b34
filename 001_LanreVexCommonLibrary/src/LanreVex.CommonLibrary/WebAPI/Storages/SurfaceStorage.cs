using System.Net.Http;
using System.Threading.Tasks;

namespace LanreVex.CommonLibrary.WebAPI.Storages
{
    /// <summary>
    /// The surfaces of the user on the API service.
    /// </summary>
    public class SurfaceStorage
    {
        internal SurfaceStorage()
        {
        }

        /// <summary>
        /// Downloads the surface that the user selected on the site.
        /// </summary>
        /// <returns>The surface, as the service gives it.</returns>
        public Task<Surface.Surface> GetSelectedSurfaceAsync()
        {
            return ApiConnection.SendAsync<Surface.Surface>(HttpMethod.Get, "surfaces/selected");
        }
    }
}
