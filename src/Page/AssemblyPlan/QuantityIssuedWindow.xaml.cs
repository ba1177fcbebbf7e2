/*
 * Code-behind for the quantity dialog; the product plan passed to the constructor goes straight
 * into a new QuantityIssuedViewModel that becomes the binding source.
 */
using Talberio.Scada.Model.domain;
using Talberio.Scada.UI.viewModel.AssemblyPlan;
using System.Windows;

namespace Talberio.Scada.UI.Page.AssemblyPlan
{
    /// <summary>
    /// QuantityIssuedWindow.xaml 的交互逻辑
    /// </summary>
    public partial class QuantityIssuedWindow : Window
    {
        public QuantityIssuedWindow(ProductPlanInfo productPlanInfo)
        {
            InitializeComponent();
            this.DataContext = new QuantityIssuedViewModel(productPlanInfo);
        }
    }
}
