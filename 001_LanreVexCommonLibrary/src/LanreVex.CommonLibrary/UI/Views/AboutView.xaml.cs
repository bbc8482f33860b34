/*
 * Code-behind of the About dialog window; constructing it only loads its XAML content.
 */
using LanreVex.CommonLibrary.UI.Services;
using System.Windows;

namespace LanreVex.CommonLibrary.UI.Views
{
    /// <summary>
    /// The About dialog.
    /// </summary>
    public partial class AboutView : Window, IDialog
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
