/*
 * Starts the WPF application by showing the login window; the main window appears only after a
 * successful login.
 */
using Talberio.Scada.UI.View;
using System.Windows;

namespace Talberio.Scada.UI
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 启动时显示登录窗口
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LoginPageView.Instance.Show();
        }
    }
}
