/*
 * Builds the control from its markup, then gives each new instance its own InventoryInfoViewModel
 * as the DataContext that the markup's bindings resolve against.
 */
using Talberio.Scada.UI.viewModel.InventoryInfo;
using System.Windows.Controls;

namespace Talberio.Scada.UI.Page.InventoryInfo
{
    public partial class InventoryInfoControl : UserControl
    {
        public InventoryInfoControl()
        {
            InitializeComponent();
            InventoryInfoViewModel inventoryInfoViewModel = new InventoryInfoViewModel();
            this.DataContext = inventoryInfoViewModel;
        }
    }
}
