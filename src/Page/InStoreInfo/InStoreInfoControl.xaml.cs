/*
 * Hosts the in-store info view and a dialog for empty boards on the shell store's PLC. The dialog
 * gets that PLC from the shared pool by the configured shell store code. Opening the empty-board
 * switch also starts a one-second timer, which reads a count from the PLC and shows it in the
 * NullAmount box through the UI dispatcher. Closing the switch stops the timer. The count in that
 * box, shown or typed, then sets how many in-store tasks are created after a confirmation prompt.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using HighWayIot.Plc;
using Talberio.Scada.Business;
using HighWayIot.Config;
using HighWayIot.Log4net;

namespace Talberio.Scada.UI.Page.InStoreInfo
{
    /// <summary>
    /// InStoreInfoControl.xaml 的交互逻辑
    /// </summary>
    public partial class InStoreInfoControl : UserControl
    {
        public InStoreInfoControl()
        {
            this.InitializeComponent();
            // Each control instance gets its own view model, set as DataContext so the XAML
            // bindings resolve against it.
            viewModel.InStoreInfo.InStoreInfoViewModel viewModel = new viewModel.InStoreInfo.InStoreInfoViewModel();
            DataContext = viewModel;
        }

        /// <summary>
        /// ShowDialog opens the empty-board dialog modally and blocks here until it closes.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            NullMaterialWindow window = new NullMaterialWindow();
            window.ShowDialog();
        }
    }


    /// <summary>
    /// NullMaterialWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NullMaterialWindow : Window
    {
        /// <summary>
        /// Filled from the pool in the constructor and keyed by store code;
        /// appConfig.shellStoreCode picks the PLC that every operation below uses.
        /// </summary>
        private Dictionary<string, IPlc> _plcDictionary = new Dictionary<string, IPlc>();
        private AppConfig appConfig = AppConfig.Instance;
        private PlcConfig plcConfig = PlcConfig.Instance;
        private LogHelper logHelper = LogHelper.Instance;
        private PlcPool _pool = PlcPool.Instance;
        private InStoreBusiness inStoreBusiness = InStoreBusiness.Instance;
        public delegate void RefreshMaterialCodeStr(string materialCodeStr, string ip);

        public static event RefreshMaterialCodeStr RefreshMaterialCodeStrEvent;
        private System.Timers.Timer _timer;
        /// <summary>
        /// The timer starts out stopped and only ticks after the open button starts it; AutoReset
        /// keeps its default, so it then fires every second.
        /// </summary>
        public NullMaterialWindow()
        {
            InitializeComponent();
            _plcDictionary = _pool.GetAll();
            _timer = new System.Timers.Timer(1000); // 设置定时器间隔（1秒）
            _timer.Elapsed += TimerElapsed;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the PLC read stays off the UI thread and only the text
        /// update is marshalled to the dispatcher.
        /// </summary>
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
           int nullAmount = ReadNullAmount();
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                NullAmount.Text = nullAmount.ToString(); 
            }));
        }

        /// <summary>
        /// Returns 0 when the PLC entry is null or a read throws. A missing store code key also
        /// throws from the indexer and is caught and logged, so a zero count looks the same as a
        /// failure.
        /// </summary>
        public int ReadNullAmount() 
        { 
            int count = 0;
            try
            {
                IPlc plc = _plcDictionary[appConfig.shellStoreCode];
                if (plc != null)
                {
                    count = plc.readInt32ByAddress(plcConfig.null_shell_amount);
                    return count;
                }
            }
            catch (Exception ex)
            {
                logHelper.Error("打开放空板按钮:" + ex.Message.ToString());
            }
            return count;
        }

        /// <summary>
        /// Polling starts before the write, so the count refresh runs even if opening the switch
        /// fails.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _timer.Start();
            bool flag = OpenNullKey();
            if (flag)
            {
                MessageBox.Show("成功打开");
            }
            else
            {
                MessageBox.Show("打开空板开关失败!");
            }
        }

        /// <summary>
        /// Polling stops before false is written, so the last count shown stays in the box for the
        /// task creation step.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            _timer.Stop();
            bool flag = CloseNullKey();
            if (flag)
            {
                MessageBox.Show("成功关闭");
            }
            else
            {
                MessageBox.Show("关闭空板开关失败!");
            }
        }
        /// <summary>
        /// Writes true to the open address. Returns false when the PLC is null, the write reports
        /// failure, or an exception is logged.
        /// </summary>
        public bool OpenNullKey() 
        {
            bool state = false;
            try
            {
                IPlc plc = _plcDictionary[appConfig.shellStoreCode];
                if (plc != null)
                {
                    state = plc.writeBoolByAddress(plcConfig.null_shell_open, true);

                }
            }
            catch (Exception ex)
            {
                logHelper.Error("打开放空板按钮:" + ex.Message.ToString());
            }
            return state;
        }
        /// <summary>
        /// Writes false to the same address OpenNullKey sets, so opening and closing share one
        /// switch bit.
        /// </summary>
        public bool CloseNullKey()
        {
            bool state = false;
            try
            {
                IPlc plc = _plcDictionary[appConfig.shellStoreCode];
                if (plc != null)
                {
                    state = plc.writeBoolByAddress(plcConfig.null_shell_open, false);

                }
            }
            catch (Exception ex)
            {
                logHelper.Error("关闭放空板按钮:" + ex.Message.ToString());
            }
            return state;
        }

        /// <summary>
        /// Stops and disposes the timer so it schedules no more ticks once the window has closed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _timer.Stop();
            _timer.Dispose();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e){
            this.window.Close();
        }



        /// <summary>
        /// Creates one in-store task per board in the NullAmount box. For example, "3" gives three
        /// InStore calls. Empty or non-numeric text becomes 0, which with any value of zero or less
        /// shows the error and clears the box.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            int num;
            try
            {
                num = int.Parse(NullAmount.Text);
            }
            catch (Exception)
            {
                num = 0;
            }
            if (num <= 0)
            {
                MessageBox.Show("数量要大于0");
                NullAmount.Text = "";
            }
            else 
            {
                MessageBoxResult result = MessageBox.Show("确认创建" + num + "个空板入库任务吗，请仔细核对空板数量", "确认", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < num; i++)
                    {
                        // Each call passes the same fixed code string and the configured robot IP.
                        inStoreBusiness.InStore("1111111111111111111111", appConfig.shellHikRobotIp);
                    }
                }
            }
            
        }
    }
}
