using System;

namespace LanreVex.CommonLibrary.UI.ViewModels.Enums
{
    /// <summary>
    /// Defines the buttons that are displayed on a message box.
    /// </summary>
    [Flags]
    public enum MessageBoxButtonTypes
    {
        /// <summary>
        /// Ok
        /// </summary>
        Ok = 1,

        /// <summary>
        /// Cancel
        /// </summary>
        Cancel = 2,

        /// <summary>
        /// Yes
        /// </summary>
        Yes = 4,

        /// <summary>
        /// No
        /// </summary>
        No = 8
    }
}
