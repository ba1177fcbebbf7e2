using Talberio.Scada.UI.viewModel.InventoryInfo;
using System.Windows.Controls;

namespace Talberio.Scada.UI.Page.InventoryInfo
{
    public partial class SpaceInfoControl : UserControl
    {
        public SpaceInfoControl()
        {
            // No DataContext is set in code, so it comes from the XAML or the parent element.
            InitializeComponent();
        }
    }
}
