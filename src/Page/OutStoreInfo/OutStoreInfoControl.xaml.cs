/*
 * Loads the control's markup, then binds it to an OutStoreInfoViewModel created for this instance
 * as the source for its bindings.
 */
using Talberio.Scada.UI.viewModel.OutStoreInfo;
using System.Windows.Controls;

namespace Talberio.Scada.UI.Page.OutStoreInfo
{
    public partial class OutStoreInfoControl : UserControl
    {
        public OutStoreInfoControl()
        {
            InitializeComponent();
            OutStoreInfoViewModel outStoreInfoViewModel = new OutStoreInfoViewModel();
            this.DataContext = outStoreInfoViewModel;

        }
    }
}
