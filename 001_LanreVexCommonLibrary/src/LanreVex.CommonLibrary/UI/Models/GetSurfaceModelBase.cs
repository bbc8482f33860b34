namespace LanreVex.CommonLibrary.UI.Models
{
    /// <summary>
    /// Builds the surface in the CAD program's document.
    /// </summary>
    public abstract class GetSurfaceModelBase
    {
        protected GetSurfaceModelBase(ProgressBarModelBase progressBar)
        {
            ProgressBar = progressBar;
        }

        /// <summary>
        /// The progress of the build.
        /// </summary>
        public ProgressBarModelBase ProgressBar { get; }

        /// <summary>
        /// Builds the surface.
        /// </summary>
        public abstract void GetSurface();
    }
}
