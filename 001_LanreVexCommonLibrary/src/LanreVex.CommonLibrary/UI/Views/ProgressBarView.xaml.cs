using LanreVex.CommonLibrary.UI.Services;
using System.Windows;

namespace LanreVex.CommonLibrary.UI.Views
{
    /// <summary>
    /// The progress bar of a long task.
    /// </summary>
    public partial class ProgressBarView : Window, IDialog
    {
        public ProgressBarView()
        {
            InitializeComponent();
        }
    }
}
