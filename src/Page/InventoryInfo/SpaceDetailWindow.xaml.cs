/*
 * Passes a store code and a space code to a SpaceDetailViewModel bound as the window's
 * DataContext, and calls that view model's Cleanup once the window has closed.
 */
using Talberio.Scada.UI.viewModel.InventoryInfo;
using System.Windows;

namespace Talberio.Scada.UI.Page.InventoryInfo
{
    /// <summary>
    /// SpaceDetailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SpaceDetailWindow : Window
    {
        public SpaceDetailWindow(string storeCode, string spaceCode)
        {
            InitializeComponent();
            SpaceDetailViewModel spaceDetailViewModel = new SpaceDetailViewModel(storeCode, spaceCode);
            this.DataContext = spaceDetailViewModel;
            this.Closed += (sender, e) => spaceDetailViewModel.Cleanup();
        }
    }
}
