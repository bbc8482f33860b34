using LanreVex.CommonLibrary.UI.Services;
using System.Windows;

namespace LanreVex.CommonLibrary.UI.Views
{
    /// <summary>
    /// The Export dialog: coordinates, model name, upload or save.
    /// </summary>
    public partial class ExportView : Window, IDialog
    {
        public ExportView()
        {
            InitializeComponent();
        }
    }
}
