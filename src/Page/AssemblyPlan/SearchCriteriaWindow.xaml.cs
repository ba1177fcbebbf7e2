/*
 * Code-behind for the criteria dialog: when an item's text box loses focus, its text is copied
 * into Configurations at that item's position.
 */
using Talberio.Scada.UI.viewModel.AssemblyPlan;
using System.Windows;
using System.Windows.Controls;

namespace Talberio.Scada.UI.Page.AssemblyPlan
{
    /// <summary>
    /// SearchCriteriaWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SearchCriteriaWindow : Window
    {
        public SearchCriteriaWindow()
        {
            InitializeComponent();
            this.DataContext = new SearchCriteriaViewModel();
        }

        /// <summary>
        /// 查询条件是字符串，绑定不能回写：编辑框失去焦点时把内容写回该条
        /// </summary>
        private void Criteria_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            // The position comes from the item container holding the text box, so the box must sit
            // inside an item of CriteriaList.
            int index = CriteriaList.ItemContainerGenerator.IndexFromContainer(CriteriaList.ContainerFromElement(textBox));
            ((SearchCriteriaViewModel)DataContext).Configurations[index] = textBox.Text;
        }
    }
}
