/*
 * Sets up the binding page control by building its XAML, then giving each instance its own
 * BindingPageViewModel as DataContext for its bindings.
 */
using Talberio.Scada.UI.viewModel.AssemblyPlan;
using System.Windows;
using System.Windows.Controls;

namespace Talberio.Scada.UI.Page.AssemblyPlan
{
    /// <summary>
    /// BindingPage.xaml 的交互逻辑
    /// </summary>
    public partial class BindingPage : UserControl
    {
        public BindingPage()
        {
            this.InitializeComponent();

            BindingPageViewModel viewModel = new BindingPageViewModel();
            DataContext = viewModel;
        }


    }
}
