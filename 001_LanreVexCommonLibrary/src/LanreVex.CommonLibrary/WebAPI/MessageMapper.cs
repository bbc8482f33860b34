using LanreVex.CommonLibrary.UI.ViewModels;

namespace LanreVex.CommonLibrary.WebAPI
{
    /// <summary>
    /// Maps server responses to pre-defined alerts.
    /// </summary>
    public static class MessageMapper
    {
        /// <summary>
        /// Creates an alert to indicate that the server is not available.
        /// </summary>
        /// <param name="details">Server response details.</param>
        public static void ShowServerConnectionErrorMessage(string details)
        {
            // The first text is the same for every failure; only details comes from the server
            // response.
            MessageBox.Show("The server does not respond or there is no Internet connection.", details);
        }
    }
}
