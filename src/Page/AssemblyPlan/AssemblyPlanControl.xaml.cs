/*
 * Sets up the assembly plan control: after InitializeComponent builds the XAML, a new
 * AssemblyPlanViewModel becomes the DataContext that the markup's bindings resolve against.
 */
using Talberio.Scada.UI.viewModel.AssemblyPlan;
using System.Windows;
using System.Windows.Controls;

namespace Talberio.Scada.UI.Page.AssemblyPlan
{
    /// <summary>
    /// AssemblyPlanControl.xaml 的交互逻辑
    /// </summary>
    public partial class AssemblyPlanControl : UserControl
    {
        public AssemblyPlanControl()
        {
            this.InitializeComponent();

            AssemblyPlanViewModel viewModel = new AssemblyPlanViewModel();
            DataContext = viewModel;
        }
    }
}
