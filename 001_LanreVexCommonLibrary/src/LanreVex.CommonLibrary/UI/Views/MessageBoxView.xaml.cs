/*
 * Code-behind of the message box window; constructing it only loads the XAML layout.
 */
using LanreVex.CommonLibrary.UI.Services;
using System.Windows;

namespace LanreVex.CommonLibrary.UI.Views
{
    /// <summary>
    /// The message box.
    /// </summary>
    public partial class MessageBoxView : Window, IDialog
    {
        public MessageBoxView()
        {
            InitializeComponent();
        }
    }
}
