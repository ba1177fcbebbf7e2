/*
 * Window whose markup loads first and whose bindings then resolve against a
 * MaterialStatisticsViewModel created anew for every window opened.
 */
using Talberio.Scada.UI.viewModel.InventoryInfo;
using System.Windows;

namespace Talberio.Scada.UI.Page.InventoryInfo
{
    public partial class MaterialStatisticsWindow : Window
    {
        public MaterialStatisticsWindow()
        {
            InitializeComponent();

            // 在代码中设置 DataContext  
            this.DataContext = new MaterialStatisticsViewModel();
        }
    }
}
