/*
 * Tile control that expects a BaseSpaceInfo as its DataContext; its detail click handler opens a
 * modal SpaceDetailWindow for that lane's store code and space code, and does nothing when the
 * DataContext is anything else.
 */
using Talberio.Scada.Business;
using Talberio.Scada.Model.domain;
using Talberio.Scada.UI.viewModel.InventoryInfo;
using System.Windows;
using System.Windows.Controls;

namespace Talberio.Scada.UI.Page.InventoryInfo
{
    public partial class SpaceInfoControl : UserControl
    {
        public SpaceInfoControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 打开本货道的明细窗口
        /// </summary>
        private void SpaceDetail_Click(object sender, RoutedEventArgs e)
        {
            // The tile's DataContext is its lane; without one there is nothing to open.
            BaseSpaceInfo lane = DataContext as BaseSpaceInfo;
            if (lane == null) return;
            SpaceDetailWindow window = new SpaceDetailWindow(lane.storeCode, lane.spaceCode);
            InventoryInfoBusiness.Instance.GetBaseSpaceDetails(lane.storeCode, lane.spaceCode);
            // ShowDialog blocks until the detail window closes, which is also when that window
            // runs its view model's Cleanup.
            window.ShowDialog();
        }
    }
}
