/*
 * Code-behind for the plan edit dialog; each window gets a new PlanInfoEditViewModel, so no state
 * carries over between openings.
 */
using Talberio.Scada.UI.viewModel.AssemblyPlan;
using System.Windows;

namespace Talberio.Scada.UI.Page.AssemblyPlan
{
    /// <summary>
    /// PlanInfoEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PlanInfoEditWindow : Window
    {
        public PlanInfoEditWindow()
        {
            InitializeComponent();
            this.DataContext = new PlanInfoEditViewModel();
        }
    }
}
