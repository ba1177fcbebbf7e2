using System.Windows;

namespace Talberio.Scada.UI.View
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑（DataContext 由登录窗口设置为 MainViewModel）
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
