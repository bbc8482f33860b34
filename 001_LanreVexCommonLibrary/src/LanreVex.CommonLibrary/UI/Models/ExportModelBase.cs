using GLTFEngine;
using GLTFEngine.Enums;
using GLTFEngine.IO;
using LanreVex.CommonLibrary.Exceptions;
using LanreVex.CommonLibrary.Properties;
using LanreVex.CommonLibrary.WebAPI;
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace LanreVex.CommonLibrary.UI.Models
{
    /// <summary>
    /// Exports the CAD program's model to glTF: saved to a .gltf or .glb file, or uploaded to the site.
    /// </summary>
    public abstract class ExportModelBase
    {
        private static readonly Regex _modelNameRule = new Regex(@"^[\p{L}\p{N} ._-]{1,64}$");

        protected ExportModelBase(ProgressBarModelBase progressBar)
        {
            ProgressBar = progressBar;
        }

        /// <summary>
        /// The progress of the export.
        /// </summary>
        public ProgressBarModelBase ProgressBar { get; }

        /// <summary>
        /// Latitude of the model.
        /// </summary>
        public double Latitude { get; private set; }

        /// <summary>
        /// Longitude of the model.
        /// </summary>
        public double Longtitude { get; private set; }

        /// <summary>
        /// Checks the name under which the model is uploaded.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="message">Why the name is refused; empty when it is valid.</param>
        /// <returns><c>true</c> if the name is valid.</returns>
        public static bool IsModelNameValid(string name, out string message)
        {
            bool isValid = !string.IsNullOrWhiteSpace(name) && _modelNameRule.IsMatch(name);
            message = isValid ? string.Empty : Resources.InvalidModelNameMessage;

            return isValid;
        }

        /// <summary>
        /// Reads a latitude, in invariant culture, from -90 to 90.
        /// </summary>
        public static bool ValidateCoordinateForLatitude(string value, out double latitude)
        {
            return ValidateCoordinate(value, 90, out latitude);
        }

        /// <summary>
        /// Reads a longitude, in invariant culture, from -180 to 180.
        /// </summary>
        public static bool ValidateCoordinateForLongitude(string value, out double longitude)
        {
            return ValidateCoordinate(value, 180, out longitude);
        }

        /// <summary>
        /// The coordinates saved with the surface in the CAD program's document.
        /// </summary>
        public abstract (double latitude, double longitude) GetSavedSurfaceCoordinates();

        public void SetLatitude(double latitude)
        {
            Latitude = latitude;
        }

        public void SetLongitude(double longitude)
        {
            Longtitude = longitude;
        }

        /// <summary>
        /// Saves the model to a .glb file, or to a .gltf file for any other extension.
        /// </summary>
        /// <exception cref="EmptyModelException">The model holds no mesh.</exception>
        /// <exception cref="OperationCanceledException">The user canceled the export.</exception>
        public async Task SaveToFileAsync(string fileName)
        {
            GltfDocument document = ReadModel();

            await Task.Run(() => Write(document, fileName));

            ProgressBar.Close();
        }

        /// <summary>
        /// Uploads the model, as .glb, with its name and coordinates.
        /// </summary>
        /// <returns>The path of the model's view on the site.</returns>
        /// <exception cref="EmptyModelException">The model holds no mesh.</exception>
        /// <exception cref="OperationCanceledException">The user canceled the export.</exception>
        public async Task<string> UploadToServerAsync(string modelName)
        {
            GltfDocument document = ReadModel();
            string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".glb");

            try
            {
                await Task.Run(() => Write(document, fileName));

                ProgressBar.Update("Uploading the model", 60);
                string viewPath = await ClientApi.ModelStorage.UploadModelAsync(fileName, modelName, Latitude, Longtitude);
                ProgressBar.ThrowIfCanceled();
                ProgressBar.Close();

                return viewPath;
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Opens the uploaded model on the site.
        /// </summary>
        /// <param name="viewPath">The path of the model's view.</param>
        public void ShowModelInSite(string viewPath)
        {
            Browser.Open(new Uri(ClientApi.Settings.LanreVexSiteUrl, viewPath));
        }

        /// <summary>
        /// Reads the CAD program's model: its meshes and materials, in meters.
        /// </summary>
        protected abstract GltfDocument GetModel();

        private static bool ValidateCoordinate(string value, double limit, out double coordinate)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out coordinate)
                && Math.Abs(coordinate) <= limit;
        }

        private GltfDocument ReadModel()
        {
            ProgressBar.Show();
            ProgressBar.Update("Reading the model", 0);

            GltfDocument document = GetModel();

            if (document.Meshes.Count == 0)
            {
                throw new EmptyModelException();
            }

            ProgressBar.ThrowIfCanceled();
            document.Build(true);

            return document;
        }

        private void Write(GltfDocument document, string fileName)
        {
            ProgressBar.Update("Writing " + Path.GetFileName(fileName), 30);

            GltfTypes type = string.Equals(Path.GetExtension(fileName), ".glb", StringComparison.OrdinalIgnoreCase)
                ? GltfTypes.Glb
                : GltfTypes.Gltf;

            using (GltfWriter writer = GltfWriter.CreateGltfWriter(fileName, type, false))
            {
                document.Save(writer);
            }

            ProgressBar.ThrowIfCanceled();
        }
    }
}
