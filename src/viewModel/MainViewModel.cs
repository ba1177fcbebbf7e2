/*
 * Drives the main window: it swaps the page shown in the content area, handles the window buttons,
 * and keeps bindable text, colour and icon strings for the MES database, two PLCs and two code
 * scanners. Construction starts the socket service and the in-store and out-store task handlers,
 * then starts two timers. A one-second DispatcherTimer refreshes the team label and clock, and a
 * five-second System.Timers.Timer rechecks the MES and PLC status. Scanner indicators change only
 * when TouchSocketBusiness raises RefreshStateEvent with an IP that matches one of the configured
 * scanner addresses. Each status method writes its properties inside
 * Application.Current.Dispatcher.Invoke, so the bound values change on the UI thread whichever
 * thread calls them.
 */
using Talberio.Scada.UI.View;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HighWayIot.Config;
using HighWayIot.Log4net;
using HighWayIot.Plc;
using HighWayIot.TouchSocket;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace Talberio.Scada.UI.viewModel
{
    /// <summary>
    /// Each status group is three strings set together (text, colour name, icon path), so a binding
    /// for any one of them changes in step with the other two.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region 全局变量

        /// <summary>
        ///配置文件
        /// </summary>
        private AppConfig appConfig = AppConfig.Instance;
        /// <summary>
        /// Plc连接池
        /// </summary>
        PlcPool _pool = PlcPool.Instance;
        /// <summary>
        /// Plc实例化集合
        /// </summary>
        private Dictionary<string, IPlc> _plcDictionary = new Dictionary<string, IPlc>();
        /// <summary>
        /// 日志插入
        /// </summary>
        private LogHelper logHelper = LogHelper.Instance;
        #endregion

        #region 文本框绑定属性
        /// <summary>
        /// MES数据库连接状态提示
        /// </summary>
        public string _mesDbUIStatusWb;
        public string MesDbUIStatusWb
        {
            get
            {
                return _mesDbUIStatusWb;
            }
            set
            {
                _mesDbUIStatusWb = value;
                RaisePropertyChanged("MesDbUIStatusWb");
            }
        }

        /// <summary>
        /// MES数据库字体颜色
        /// </summary>
        public string _mesDbUIColor;
        public string MesDbUIColor
        {
            get
            {
                return _mesDbUIColor;
            }
            set
            {
                _mesDbUIColor = value;
                RaisePropertyChanged("MesDbUIColor");
            }
        }

        /// <summary>
        /// MES数据库状态指示灯
        /// </summary>
        public string _mesUIIcon;
        public string MesUIIcon
        {
            get
            {
                return _mesUIIcon;
            }
            set
            {
                _mesUIIcon = value;
                RaisePropertyChanged("MesUIIcon");
            }
        }


        /// <summary>
        /// Plc连接状态提示
        /// </summary>
        public string _plcUIStatusWb;
        public string PlcUIStatusWb
        {
            get
            {
                return _plcUIStatusWb;
            }
            set
            {
                _plcUIStatusWb = value;
                RaisePropertyChanged("PlcUIStatusWb");
            }
        }

        /// <summary>
        /// Plc字体颜色
        /// </summary>
        public string _plcUIColor;
        public string PlcUIColor
        {
            get
            {
                return _plcUIColor;
            }
            set
            {
                _plcUIColor = value;
                RaisePropertyChanged("PlcUIColor");
            }
        }

        /// <summary>
        /// Plc状态指示灯
        /// </summary>
        public string _plcUIIcon;
        public string PlcUIIcon
        {
            get
            {
                return _plcUIIcon;
            }
            set
            {
                _plcUIIcon = value;
                RaisePropertyChanged("PlcUIIcon");
            }
        }
        /// <summary>
        /// 内胆Plc连接状态提示
        /// </summary>
        public string _ndPlcUIStatusWb;
        public string NdPlcUIStatusWb
        {
            get
            {
                return _ndPlcUIStatusWb;
            }
            set
            {
                _ndPlcUIStatusWb = value;
                RaisePropertyChanged("NdPlcUIStatusWb");
            }
        }

        /// <summary>
        /// 内胆Plc字体颜色
        /// </summary>
        public string _ndPlcUIColor;
        public string NdPlcUIColor
        {
            get
            {
                return _ndPlcUIColor;
            }
            set
            {
                _ndPlcUIColor = value;
                RaisePropertyChanged("NdPlcUIColor");
            }
        }

        /// <summary>
        ///  内胆Plc状态指示灯
        /// </summary>
        public string _ndPlcUIIcon;
        public string NdPlcUIIcon
        {
            get
            {
                return _ndPlcUIIcon;
            }
            set
            {
                _ndPlcUIIcon = value;
                RaisePropertyChanged("NdPlcUIIcon");
            }
        }

        /// <summary>
        /// 箱壳扫码器状态提示
        /// </summary>
        public string _scanner1UIStatusWb;
        public string Scanner1UIStatusWb
        {
            get
            {
                return _scanner1UIStatusWb;
            }
            set
            {
                _scanner1UIStatusWb = value;
                RaisePropertyChanged("Scanner1UIStatusWb");
            }
        }
        /// <summary>
        /// 箱壳扫码器字体颜色
        /// </summary>
        public string _scanner1UIColor;
        public string Scanner1UIColor
        {
            get
            {
                return _scanner1UIColor;
            }
            set
            {
                _scanner1UIColor = value;
                RaisePropertyChanged("Scanner1UIColor");
            }
        }

        /// <summary>
        /// 箱壳扫码器状态指示灯
        /// </summary>
        public string _scanner1UIIcon;
        public string Scanner1UIIcon
        {
            get
            {
                return _scanner1UIIcon;
            }
            set
            {
                _scanner1UIIcon = value;
                RaisePropertyChanged("Scanner1UIIcon");
            }
        }

        /// <summary>
        /// 内胆扫码器状态提示
        /// </summary>
        public string _scanner2UIStatusWb;
        public string Scanner2UIStatusWb
        {
            get
            {
                return _scanner2UIStatusWb;
            }
            set
            {
                _scanner2UIStatusWb = value;
                RaisePropertyChanged("Scanner2UIStatusWb");
            }
        }

        /// <summary>
        /// 内胆扫码器字体颜色
        /// </summary>
        public string _scanner2UIColor;
        public string Scanner2UIColor
        {
            get
            {
                return _scanner2UIColor;
            }
            set
            {
                _scanner2UIColor = value;
                RaisePropertyChanged("Scanner2UIColor");
            }
        }

        /// <summary>
        /// 内胆扫码器状态指示灯
        /// </summary>
        public string _scanner2UIIcon;
        public string Scanner2UIIcon
        {
            get
            {
                return _scanner2UIIcon;
            }
            set
            {
                _scanner2UIIcon = value;
                RaisePropertyChanged("Scanner2UIIcon");
            }
        }

        /// <summary>
        /// 当前日期时间
        /// </summary>
        public string _currentDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        public string CurrentDateTime
        {
            get
            {
                return _currentDateTime;
            }
            set
            {
                _currentDateTime = value;
                RaisePropertyChanged("CurrentDateTime");
            }
        }



        /// <summary>
        /// 当前班次
        /// </summary>
        public string _shiftStr = string.Empty;
        public string ShiftStr
        {
            get
            {
                return _shiftStr;
            }
            set
            {
                _shiftStr = value;
                RaisePropertyChanged("ShiftStr");
            }
        }

        /// <summary>
        /// 当前班组
        /// </summary>
        public string _teamName;
        public string TeamName
        {
            get
            {
                return _teamName;
            }
            set
            {
                _teamName = value;
                RaisePropertyChanged("TeamName");
            }
        }

        /// <summary>
        /// PLC状态指示灯
        /// </summary>
        private int _PlcStatus = 0;

        public int PlcStatus
        {
            get { return _PlcStatus; }
            set { _PlcStatus = value; RaisePropertyChanged("PlcStatus"); }
        }
        /// <summary>
        /// 当前箱壳扫码器状态
        /// </summary>
        private int _ShellScannerStatus = 0;

        public int ShellScannerStatus
        {
            get { return _ShellScannerStatus; }
            set { _ShellScannerStatus = value; RaisePropertyChanged("ShellScannerStatus"); }
        }

        /// <summary>
        /// 当前内胆扫码器状态
        /// </summary>
        private int _BoldScannerStatus = 0;

        public int BoldScannerStatus
        {
            get { return _BoldScannerStatus; }
            set { _BoldScannerStatus = value; RaisePropertyChanged("BoldScannerStatus"); }
        }

        #endregion
        #region 控件绑定路径
        /// <summary>
        /// 用户控件绑定路径
        /// </summary>
        public UserControl _content;
        public UserControl UserContent
        {
            get { return _content; }
            set { _content = value; RaisePropertyChanged("UserContent"); }
        }

        /// <summary>
        /// 控制界面的跳转
        /// </summary>
        private readonly LogInfoControl logInfoControl = new LogInfoControl();
        /// <summary>
        /// Each page is created once, together with the view model, and reused on every navigation,
        /// so whatever a page holds stays in place when the user leaves it and comes back.
        /// </summary>
        private readonly Page.InStoreInfo.InStoreInfoControl inStoreInfoControl = new Page.InStoreInfo.InStoreInfoControl();
        private readonly Page.OutStoreInfo.OutStoreInfoControl outStoreInfoControl = new Page.OutStoreInfo.OutStoreInfoControl();
        private readonly Page.TaskInfo.TaskInfoControl taskInfoControl = new Page.TaskInfo.TaskInfoControl();
        private readonly Page.InventoryInfo.InventoryInfoControl inventoryInfoControl = new Page.InventoryInfo.InventoryInfoControl();
        private readonly Page.AssemblyPlan.AssemblyPlanControl assemblyPlanControl = new Page.AssemblyPlan.AssemblyPlanControl();
        private readonly Page.AssemblyPlan.BindingPage bindingPage = new Page.AssemblyPlan.BindingPage();
        #endregion

        #region 构造函数
        /// <summary>
        /// Singleton socket service; the constructor starts it, and its static RefreshStateEvent
        /// feeds RefreshScanner.
        /// </summary>
        private readonly TouchSocketBusiness touchSocket = TouchSocketBusiness.Instance;
        /// <summary>
        /// 构造函数
        /// </summary>
        public MainViewModel()
        {
            //启动TouchSocket
            touchSocket.StartTouchSocket();
            //启动出入库任务处理
            Talberio.Scada.Business.InStoreTaskHandle.Instance.Start();
            Talberio.Scada.Business.OutStoreBusiness.Instance.Start();

            // Built on the constructing thread, this DispatcherTimer ticks on that thread's
            // dispatcher once a second to update the clock and team label.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
            // The socket layer reports scanner connection changes as (ip, connected); the lambda
            // forwards them to the IP-matching overload of RefreshScanner.
            TouchSocketBusiness.RefreshStateEvent += (ip, flag) => RefreshScanner(ip, flag);




            // The false argument is MvvmLight's keepTargetAlive flag; the commands are stored on
            // this object, which keeps the lambdas referenced for as long as the view model lives.
            ControlOnClickCommand = new RelayCommand<object>(obj => ControlOnClick(obj), false);
            OpenSystemKeyboardCommand = new RelayCommand(OpenSystemKeyboard, false);
            FormControlCommand = new RelayCommand<object>(obj => FormControl(obj), false);
            CloseCommand = new RelayCommand<object>(obj => CloseWindow(obj), false);
            MinCommand = new RelayCommand<object>(obj => MinWindow(obj), false);
            //界面初始化
            UserContent = inStoreInfoControl;
            // init runs last, so the header label is filled, both scanner lights start red, and
            // the five-second status timer starts only after the commands and first page are set.
            init();
        }

        /// <summary>
        /// Routes a scanner state report to the matching indicator by comparing the IP with the two
        /// configured scanner IPs.
        /// </summary>
        public void RefreshScanner(string ip, bool flag)
        {
            // An IP that matches neither configured address is ignored; if both settings held the
            // same IP, only the shell scanner branch would run.
            if (ip == appConfig.shellHikRobotIp)
            {
                //箱壳扫码器
                ShellScannerState(flag);
            }
            else if (ip == appConfig.linerHikRobotIp)
            {
                //内胆扫码器
                LinerScannerState(flag);
            }
        }



        #endregion


        #region 动作响应
        /// <summary>
        /// 控制界面的跳转
        /// </summary>
        public RelayCommand<object> ControlOnClickCommand { get; set; }
        /// <summary>
        /// 打开系统虚拟键盘
        /// </summary>
        public RelayCommand OpenSystemKeyboardCommand { get; set; }
        /// <summary>
        /// 主窗体控制命令
        /// </summary>
        public RelayCommand<object> FormControlCommand { get; set; }
        /// <summary>
        /// 最小化窗体
        /// </summary>
        public RelayCommand<object> MinCommand { get; set; }
        /// <summary>
        /// 关闭窗体
        /// </summary>
        public RelayCommand<object> CloseCommand { get; set; }
        /// <summary>
        /// 控制界面的跳转
        /// </summary>
        /// <param name="obj"></param>
        private void ControlOnClick(object obj)
        {
            // Maps the string CommandParameter from the view to one of the page instances and
            // assigns it to UserContent, which raises the change the content host binds to.
            try
            {
                // A parameter that is not a string becomes null, which matches no case and falls
                // to default, showing the in-store page.
                string id = obj as string;
                switch (id)
                {
                    case "instoreInfo":
                        UserContent = inStoreInfoControl;
                        break;
                    case "outstoreInfo":
                        UserContent = outStoreInfoControl;
                        break;
                    case "taskInfo":
                        UserContent = taskInfoControl;
                        break;
                    case "inventoryInfo":
                        UserContent = inventoryInfoControl;
                        break;
                    case "logInfo":
                        UserContent = logInfoControl;
                        break;
                    case "assemblyPlan":
                        UserContent = assemblyPlanControl;
                        break;
                    case "bindingPage":
                        UserContent = bindingPage;
                        break;
                    default:
                        UserContent = inStoreInfoControl;
                        break;
                }
            }
            catch (Exception ex)
            {
                logHelper.Error("界面跳转逻辑异常", ex);
            }
        }

        /// <summary>
        /// 打开系统自带的虚拟键盘
        /// </summary>
        private void OpenSystemKeyboard()
        {
            try
            {
                Process process = new Process();
                // The keyboard executable is taken from the system folder. If it is absent, Start
                // throws, and the catch shows the message box.
                process.StartInfo.FileName = System.IO.Path.Combine(Environment.SystemDirectory, "osk.exe");
                // Verb is honoured only with shell execute, so UseShellExecute must be true for
                // the runas elevation request to take effect.
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.Verb = "runas"; //管理员权限
                // If the user declines the elevation prompt, Start throws, and the catch logs the
                // exception and shows the same message box.
                process.Start();
            }
            catch (Exception ex)
            {
                logHelper.Error("打开系统键盘逻辑异常", ex);
                // DefaultDesktopOnly lets the box appear without an owner window, so the error
                // shows even though the call comes from the view model.
                MessageBox.Show($@"系统键盘打开异常:{ex.Message}", @"提示", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
        }
        /// <summary>
        /// 窗体控制
        /// </summary>
        /// <param name="obj"></param>
        private void FormControl(object obj)
        {
            try
            {
                // Only the "Normal" parameter does anything; any other value, or a non-string,
                // leaves the window unchanged.
                string id = obj as string;
                switch (id)
                {
                    case "Normal":
                        // Toggles between Normal and Maximized; a minimized window matches neither
                        // branch and stays minimized.
                        if (Application.Current.MainWindow.WindowState == WindowState.Normal)
                        {
                            Application.Current.MainWindow.WindowState = WindowState.Maximized;
                        }
                        else if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
                        {
                            Application.Current.MainWindow.WindowState = WindowState.Normal;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                logHelper.Error("窗体控制逻辑异常", ex);
            }
        }

        /// <summary>
        /// 最小化窗体
        /// </summary>
        /// <param name="parameter"></param>
        private void MinWindow(object parameter)
        {
            // The view passes the window itself as the parameter; anything that is not a Window is
            // ignored.
            Window minWin = parameter as Window;
            if (minWin == null) return;
            minWin.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="parameter"></param>
        public void CloseWindow(object parameter)
        {
            // As in MinWindow, a parameter that is not a Window ends the call without a prompt.
            Window loseWin = parameter as Window;
            if (loseWin == null) return;

            //判断是否关闭
            if (MessageBox.Show("确定要退出系统吗？", "系统提醒", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // 关闭前清空缓存
                appConfig.TeamCode = "";
                // Within a second, timer_Tick rebuilds the header from these cleared values, so
                // the label reads with the team and user parts empty until someone logs in again.
                appConfig.TeamName = "";
                appConfig.Account = "";
                // The window is hidden rather than closed, so this view model, its pages and both
                // timers stay alive while the login view is shown.
                loseWin.Hide();
                // The login view is a singleton, so logging out shows the existing instance again
                // instead of creating a new one.
                LoginPageView loginPageView = LoginPageView.Instance;
                loginPageView.Show();
            }
        }

        #endregion


        #region 刷新状态
        /// <summary>
        /// 控制界面的初始化
        /// </summary>
        public void init()
        {
            // Same format as timer_Tick: for team "A" and account "u1" the label reads 班组:A
            // 用户:u1, with two spaces before 用户.
            TeamName = "班组:" + appConfig.TeamName + "  用户:" + appConfig.Account;
            //刷新扫码器连接状态
            ShellScannerState(false);
            LinerScannerState(false);
            //定义定时器
            Timer timer = new Timer(5000);
            timer.Elapsed += new ElapsedEventHandler(RefreshStatus);
            timer.AutoReset = true;
            // Setting Enabled to true already starts the timer; the later Start call leaves it
            // running.
            timer.Enabled = true;
            timer.Start();
        }

        /// <summary>
        /// 定时刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void RefreshStatus(object sender, ElapsedEventArgs e)
        {
            // One try covers both refreshes, so an exception in RefreshMesDb also skips RefreshPlc
            // for that tick; only the message is logged, without the stack trace.
            try
            {

                //刷新MES数据库连接状态
                RefreshMesDb();
                //刷新Plc连接状态
                RefreshPlc();
            }
            catch (Exception ex)
            {
                logHelper.Error(ex.Message.ToString());
            }
        }


        /// <summary>
        /// 刷新Mes连接状态
        /// </summary>
        public void RefreshMesDb()
        {
            // Passes a constant true, so the MES indicator text, colour and icon are set from the
            // true branch of MesDbState on every refresh.
            MesDbState(true);
        }

        /// <summary>
        /// 刷新Plc连接状态
        /// </summary>
        public void RefreshPlc()
        {
            // Replaces the field with whatever the pool's keyValuePairs returns, so the checks
            // below see the pool's current entries.
            _plcDictionary = _pool.keyValuePairs;
            //判断是否连接成功
            _plcDictionary.TryGetValue(appConfig.shellStoreCode, out IPlc shellPlc);
            // TryGetValue leaves shellPlc null when the store code is not a key, so a missing
            // entry and a null entry both give the red state.
            if (shellPlc != null)
            {
                //连接正常
                PlcState(true);
            }
            else
            {
                PlcState(false);
            }
            // The liner PLC is looked up the same way, under the liner store code, and drives the
            // separate Nd indicator.
            _plcDictionary.TryGetValue(appConfig.linerStoreCode, out IPlc linerPlc);
            if (linerPlc != null)
            {
                //连接正常
                NdPlcState(true);
            }
            else
            {
                NdPlcState(false);
            }
        }

        /// <summary>
        /// 刷新扫码器连接状态
        /// </summary>
        public void RefreshScanner()
        {
            // Sets both scanner indicators to the disconnected state, the same as init does at
            // start-up.
            string shellIp = appConfig.shellHikRobotIp;
            string linerIp = appConfig.linerHikRobotIp;
            //刷新扫码器连接状态
            ShellScannerState(false);
            LinerScannerState(false);
        }


        /// <summary>
        /// MES连接状态
        /// </summary>
        /// <param name="type"></param>
        public void MesDbState(bool type)
        {

            // Invoke is synchronous: the timer thread waits until the UI thread has applied all
            // three property changes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (type)
                {
                    MesDbUIStatusWb = "MES数据库连接成功";
                    MesDbUIColor = "Green";
                    MesUIIcon = "templates/image/Green.png";
                }
                else
                {
                    MesDbUIStatusWb = "MES数据库异常";
                    MesDbUIColor = "Red";
                    MesUIIcon = "templates/image/Red.png";
                }
            });

        }



        /// <summary>
        /// Plc连接状态
        /// </summary>
        /// <param name="type"></param>
        public void PlcState(bool type)
        {

            // No try here: an exception propagates to RefreshStatus, which logs it and skips the
            // rest of that tick.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (type)
                {
                    PlcUIStatusWb = "箱壳PLC连接成功";
                    PlcUIColor = "Green";
                    PlcUIIcon = "templates/image/Green.png";
                }
                else
                {
                    PlcUIStatusWb = "箱壳PLC状态异常";
                    PlcUIColor = "Red";
                    PlcUIIcon = "templates/image/Red.png";
                }
            });

        }

        /// <summary>
        /// 内胆Plc连接状态
        /// </summary>
        /// <param name="type"></param>
        public void NdPlcState(bool type)
        {

            Application.Current.Dispatcher.Invoke(() =>
            {
                // true gives the "连接成功" text in green with Green.png; false gives the "状态异常" text
                // in red with Red.png.
                if (type)
                {
                    NdPlcUIStatusWb = "内胆PLC连接成功";
                    NdPlcUIColor = "Green";
                    NdPlcUIIcon = "templates/image/Green.png";
                }
                else
                {
                    NdPlcUIStatusWb = "内胆PLC状态异常";
                    NdPlcUIColor = "Red";
                    NdPlcUIIcon = "templates/image/Red.png";
                }
            });

        }

        /// <summary>
        /// 箱壳扫码器连接状态
        /// </summary>
        /// <param name="type"></param>
        public void ShellScannerState(bool type)
        {
            // Unlike the PLC methods, exceptions are caught here, because this method is also
            // called from init and from the socket event, which have no catch of their own.
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (type)
                    {
                        // Both branches set the same label text; only the colour and icon show
                        // whether the scanner is connected.
                        Scanner1UIStatusWb = "箱壳扫码器";
                        Scanner1UIColor = "Green";
                        Scanner1UIIcon = "templates/image/Green.png";
                    }
                    else
                    {
                        Scanner1UIStatusWb = "箱壳扫码器";
                        Scanner1UIColor = "Red";
                        Scanner1UIIcon = "templates/image/Red.png";
                    }

                });
            }
            catch (Exception ex)
            {
                logHelper.Error(ex.Message.ToString());
            }
        }

        /// <summary>
        /// 内胆扫码器连接状态
        /// </summary>
        /// <param name="type"></param>
        public void LinerScannerState(bool type)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (type)
                    {
                        // Mirrors ShellScannerState for the liner scanner, writing the Scanner2
                        // properties.
                        Scanner2UIStatusWb = "内胆扫码器";
                        Scanner2UIColor = "Green";
                        Scanner2UIIcon = "templates/image/Green.png";
                    }
                    else
                    {
                        Scanner2UIStatusWb = "内胆扫码器";
                        Scanner2UIColor = "Red";
                        Scanner2UIIcon = "templates/image/Red.png";
                    }
                });
            }
            catch (Exception ex)
            {
                logHelper.Error(ex.Message.ToString());
            }
        }
        #endregion

        /// <summary>
        /// 主窗体日期时间刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_Tick(object sender, EventArgs e)
        {
            // The timer already ticks on the dispatcher thread, so Invoke here runs the body
            // directly; the label picks up team or account changes, such as a logout clearing
            // them.
            Application.Current.Dispatcher.Invoke(() =>
            {
                TeamName = "班组:" + appConfig.TeamName + "  用户:" + appConfig.Account;
                CurrentDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            });
        }
    }

}
