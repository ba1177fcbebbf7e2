/*
 * Loads the control's markup, then makes a newly constructed LinerInventoryViewModel its
 * DataContext, so each instance of the control gets a view model of its own.
 */
using Talberio.Scada.UI.viewModel.InventoryInfo;
using System.Windows.Controls;

namespace Talberio.Scada.UI.Page.InventoryInfo
{
    public partial class  LinerInventory : UserControl
    {
        public LinerInventory()
        {
            InitializeComponent();
            LinerInventoryViewModel linerInventoryViewModel = new LinerInventoryViewModel();
            this.DataContext = linerInventoryViewModel;
        }
    }
}
