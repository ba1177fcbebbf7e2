/*
 * Loads the control's markup and makes a freshly constructed ShellInventoryViewModel its
 * DataContext, so every instance of the control gets its own view model.
 */
using Talberio.Scada.UI.viewModel.InventoryInfo;
using System.Windows.Controls;

namespace Talberio.Scada.UI.Page.InventoryInfo
{
    public partial class ShellInventory : UserControl
    {
        public ShellInventory()
        {
            InitializeComponent();
            ShellInventoryViewModel shellInventoryViewModel = new ShellInventoryViewModel();
            this.DataContext = shellInventoryViewModel;
        }
    }
}
