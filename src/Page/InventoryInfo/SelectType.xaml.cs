/*
 * Dialog that passes its count and space code to a SelectTypeViewModel bound as DataContext,
 * forwards each grid selection change to that view model's MouseClick with the grid as sender, and
 * closes itself when the view model raises closeEvent.
 */
using Talberio.Scada.Model.domain;
using Talberio.Scada.UI.viewModel.InventoryInfo;
using System.Windows;
using System.Windows.Controls;

namespace Talberio.Scada.UI.Page.InventoryInfo
{
    public partial class SelectType : Window
    {

        SelectTypeViewModel viewModel = null;

        public SelectType(int ncount, string spaceCode)
        {
            InitializeComponent();
            viewModel = new SelectTypeViewModel(ncount, spaceCode);

            this.DataContext = viewModel;
            viewModel.closeEvent += closeWindow;
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewModel.MouseClick(sender);
        }

        private void closeWindow()
        {
            this.Close();
        }


    }
}
