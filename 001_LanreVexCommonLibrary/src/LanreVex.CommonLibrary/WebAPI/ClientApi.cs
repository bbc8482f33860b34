using System;
using LanreVex.CommonLibrary.WebAPI.Authorizations;
using LanreVex.CommonLibrary.WebAPI.Storages;

namespace LanreVex.CommonLibrary.WebAPI
{
    /// <summary>
    /// Contains instances of classes for interacting with the API service.
    /// </summary>
    public static class ClientApi
    {
        /// <summary>
        /// Each instance is created on first use of its property and then shared. Lazy's default
        /// mode builds it only once, even when threads race.
        /// </summary>
        private static readonly Lazy<Settings> _settings;
        private static readonly Lazy<ModelStorage> _modelStorage;
        private static readonly Lazy<Authorization> _authorization;
        private static readonly Lazy<SurfaceStorage> _surfaceStorage;

        static ClientApi()
        {
            // The ApiUrl setter in Settings reaches Authorization through this class, so changing
            // the API address creates Authorization if it does not exist yet.
            _settings = new Lazy<Settings>(() => new Settings());
            _authorization = new Lazy<Authorization>(() => new Authorization());
            _modelStorage = new Lazy<ModelStorage>(() => new ModelStorage());
            _surfaceStorage = new Lazy<SurfaceStorage>(() => new SurfaceStorage());
        }

        /// <summary>
        /// An instance of the class for managing the application configuration.
        /// </summary>
        public static Settings Settings => _settings.Value;

        /// <summary>
        /// Instance of the class for interacting with the API service authorization.
        /// </summary>
        public static Authorization Authorization => _authorization.Value;

        /// <summary>
        /// An instance of the class for interacting with the API service <see cref="ModelStorage"/>.
        /// </summary>
        public static ModelStorage ModelStorage => _modelStorage.Value;

        /// <summary>
        /// An instance of the class for interacting with the API service <see cref="SurfaceStorage"/>.
        /// </summary>
        public static SurfaceStorage SurfaceStorage => _surfaceStorage.Value;
    }
}
