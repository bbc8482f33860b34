using LanreVex.CommonLibrary.UI.Services;
using System.Windows;

namespace LanreVex.CommonLibrary.UI.Views
{
    /// <summary>
    /// The Main panel: the add-in's commands.
    /// </summary>
    public partial class MainPanelView : Window, IDialog
    {
        public MainPanelView()
        {
            InitializeComponent();
        }
    }
}
