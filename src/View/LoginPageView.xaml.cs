/*
 * Checks the account and password against the user table, stores the user's account and team in
 * AppConfig, then shows the main window and hides itself. A single login window lives for the
 * whole run and keeps the main window from the first login, so later logins reuse it along with
 * its view model.
 */
using Talberio.Scada.Model.domain;
using Talberio.Scada.UI.viewModel;
using HighWayIot.Config;
using HighWayIot.Log4net;
using HighWayIot.Repository.service;
using System;
using System.Windows;

namespace Talberio.Scada.UI.View
{
    /// <summary>
    /// 登录窗口：一个实例，退出登录时再次显示
    /// </summary>
    public partial class LoginPageView : Window
    {
        private static LoginPageView instance;

        /// <summary>
        /// 主窗体，首次登录时创建，之后登录只再次显示
        /// </summary>
        private MainWindow mainWindow;

        public static LoginPageView Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LoginPageView();
                }
                return instance;
            }
        }

        private LoginPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 登录
        /// </summary>
        private void Login_Click(object sender, RoutedEventArgs e)
        {
            // Only the account is trimmed; the password is compared exactly as typed.
            string account = AccountBox.Text.Trim();
            string password = PasswordBox.Password;
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(password))
            {
                MessageBox.Show("请输入账号和密码", "提示");
                return;
            }

            SysUserInfo userInfo;
            try
            {
                // A database failure is logged and shown, and the window stays open for another
                // try.
                userInfo = RegisterServices.Instance.GetService<ISysUserInfoService>().GetUserInfo(account, password);
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Error("登录校验异常", ex);
                MessageBox.Show("登录校验异常:" + ex.Message, "提示");
                return;
            }
            if (userInfo == null)
            {
                MessageBox.Show("账号或密码错误", "提示");
                return;
            }

            AppConfig appConfig = AppConfig.Instance;
            // Other parts of the program read the signed-in account and team from the AppConfig
            // singleton, so these values are set before the main window appears.
            appConfig.Account = userInfo.account;
            appConfig.TeamCode = userInfo.teamCode;
            appConfig.TeamName = userInfo.teamName;

            if (mainWindow == null)
            {
                mainWindow = new MainWindow();
                mainWindow.DataContext = new MainViewModel();
            }
            Application.Current.MainWindow = mainWindow;
            mainWindow.Show();
            // Clearing the password leaves the field empty when the window returns. Hide is used
            // instead of Close because closing this window shuts the program down.
            PasswordBox.Clear();
            Hide();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Closing the login window ends the program, even while the main window is hidden.
            Application.Current.Shutdown();
        }
    }
}
