/*
 * Code-behind for the log page; each constructed control binds its own new RecordViewModel.
 */
using Talberio.Scada.UI.viewModel;
using System.Windows.Controls;

namespace Talberio.Scada.UI.View
{
    /// <summary>
    /// LogInfoControl.xaml 的交互逻辑（日志页：用户列表）
    /// </summary>
    public partial class LogInfoControl : UserControl
    {
        public LogInfoControl()
        {
            InitializeComponent();
            this.DataContext = new RecordViewModel();
        }
    }
}
