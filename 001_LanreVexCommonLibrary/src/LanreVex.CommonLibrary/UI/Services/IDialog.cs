using System;
using System.Windows;
using System.Windows.Threading;

namespace LanreVex.CommonLibrary.UI.Services
{
    /// <summary>
    /// Interface of Viewless Dialog
    /// </summary>
    public interface IDialog
    {
        /// <summary>
        /// Parent Window
        /// </summary>
        Window Owner { get; set; }

        /// <summary>
        /// Dispatcher
        /// </summary>
        Dispatcher Dispatcher { get; }

        /// <summary>
        /// DataContext
        /// </summary>
        object DataContext { get; set; }

        /// <summary>
        /// DialogResult
        /// </summary>
        Nullable<bool> DialogResult { get; set; }

        /// <summary>
        /// ShowDialog
        /// </summary>
        Nullable<bool> ShowDialog();

        /// <summary>
        /// Show
        /// </summary>
        void Show();

        /// <summary>
        /// Close
        /// </summary>
        void Close();
    }
}
