/*
 * Binds a scanned shell code to a liner code and shows the progress on a WPF screen. GunBusiness
 * raises a scan event, which calls ReceiveCodeAndBinding. That method shows both codes, then calls
 * BindingCode under a lock. BindingCode checks the codes, inserts or updates the binding record,
 * and on success completes the newest matching real task. It then reloads the record list
 * (LoadData) and the per-model column chart (LoadCharts). Collections bound to the view are only
 * changed inside Dispatcher.Invoke. The static RefreshChartsEvent tells other listeners that a
 * task was completed.
 */
using Talberio.Scada.Business;
using Talberio.Scada.Model.domain;
using Talberio.Scada.Model.dto;
using Talberio.Scada.UI.Page.Model;
using HighWayIot.Common;
using GalaSoft.MvvmLight;
using HighWayIot.Config;
using HighWayIot.Log4net;
using HighWayIot.Repository.service;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using LiveCharts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows;


namespace Talberio.Scada.UI.viewModel.AssemblyPlan
{
    /// <summary>
    /// 烟感组装界面的viewmodel
    /// </summary>
    public class BindingPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved once in the constructor through RegisterServices and used for record queries,
        /// material lookup and task handling.
        /// </summary>
        private IRealTaskInfoService _taskInfoService;
        private ICodeBindingRecordServices _codeBindingRecordServices;
        private IBaseMaterialInfoService _materialInfoService;

        private LogHelper logHelper = LogHelper.Instance;
        private SpeechStr speechStr = SpeechStr.Instance;
        private AppConfig appConfig = AppConfig.Instance;
        private OutStoreBusiness outStoreBusiness = OutStoreBusiness.Instance;
        private RegisterServices registerServices = RegisterServices.Instance;
        /// <summary>
        /// The latest shell code and liner code shown on screen; the matching time fields hold
        /// DateTime.Now in the default ToString format.
        /// </summary>
        private string code1 = string.Empty;
        private string code1Time = string.Empty;

        private string code2 = string.Empty;
        private string code2Time = string.Empty;
        private string bindingInfo = string.Empty;

        /// <summary>
        /// Backing field of MsgUIColor; RefreshAndWriteLog sets it to "Red" for warnings and
        /// "White" otherwise.
        /// </summary>
        public string msgUIColor;
        /// <summary>
        /// Chart axis labels: one per model group, followed by a final total label.
        /// </summary>
        private List<string> productionHourList = new List<string>();
        /// <summary>
        /// Makes BindingCode calls run one at a time, even though each scan starts its own
        /// Task.Run.
        /// </summary>
        private readonly object bindingLock = new object();
        private SeriesCollection modelStatistics = new SeriesCollection();

        public BindingPageViewModel()
        {
            // All three services must be resolved before LoadData and LoadCharts run, because both
            // use _codeBindingRecordServices.
            _codeBindingRecordServices = registerServices.GetService<ICodeBindingRecordServices>();
            _materialInfoService = registerServices.GetService<IBaseMaterialInfoService>();
            _taskInfoService = registerServices.GetService<IRealTaskInfoService>();
            //订阅条码接收事件
            GunBusiness.RefreshMaterialCodeStrEvent += new GunBusiness.RefreshMaterialCodeStr(ReceiveCodeAndBinding);
            // LoadData returns at its first await, so the list fills later. LoadCharts has no
            // await, so it runs to the end on the constructor's thread, including its blocking
            // query.
            LoadData();
            LoadCharts();
        }
        #region 条码接收
        /// <summary>
        /// This runs on the scanner event thread and moves the work to the thread pool so the scan
        /// source is not blocked. Property setters raise PropertyChanged from that background
        /// thread. Bindings run one at a time, so a shell scanned twice gets one record.
        /// </summary>
        public void ReceiveCodeAndBinding(string shellCode, string linerCode)
        {
            Task.Run(() =>
            {
                // The display is refreshed outside the lock, so the screen can show a newer scan
                // while an earlier pair is still being bound.
                RefreshCode(shellCode, 1);
                RefreshCode(linerCode, 2);
                lock (bindingLock)
                {
                    BindingCode(shellCode, linerCode);
                }
            });
        }
        #endregion
        #region 条码刷新
        private void RefreshCode(string code, int flag)
        {
            // Flag 1 updates the shell fields; any other value updates the liner fields.
            if (flag == 1)
            {
                DateTime dt = DateTime.Now;
                Code1 = code;
                Code1Time = dt.ToString();
            }
            else
            {
                DateTime dt = DateTime.Now;
                Code2 = code;
                Code2Time = dt.ToString();
            }
        }
        /// <summary>
        /// Resets only the displayed codes, times and message; MsgUIColor, the list and the chart
        /// keep their values.
        /// </summary>
        public void Clear()
        {
            Code1 = string.Empty;
            Code2 = string.Empty;
            Code1Time = string.Empty;
            Code2Time = string.Empty;
            BindingInfo = string.Empty;
        }

        /// <summary>
        /// 刷新日志
        /// </summary>
        /// <param name="logStr"></param>
        private void RefreshAndWriteLog(string logStr, bool warnflag = false)
        {

            // The time of day is formatted as hours:minutes:seconds, so a call at 14:05:09
            // produces "14:05:09:" followed by the message.
            TimeSpan t = DateTime.Now.TimeOfDay;
            string tStr = t.ToString(@"hh\:mm\:ss");

            BindingInfo = tStr + ":" + logStr;
            // The color is set after BindingInfo, so the view is notified of the new text first
            // and then of its color.
            if (warnflag)
            {
                this.MsgUIColor = "Red";
            }
            else
            {
                this.MsgUIColor = "White";
            }
            //写入日志
            logHelper.Info(BindingInfo);
        }

        public string MsgUIColor
        {
            get { return msgUIColor; }
            set { msgUIColor = value; RaisePropertyChanged("MsgUIColor"); }
        }


        public string Code1
        {
            get { return code1; }
            set { code1 = value; RaisePropertyChanged("Code1"); }
        }

        public string Code1Time
        {
            get { return code1Time; }
            set { code1Time = value; RaisePropertyChanged("Code1Time"); }
        }

        public string Code2
        {
            get { return code2; }
            set { code2 = value; RaisePropertyChanged("Code2"); }
        }

        public string Code2Time
        {
            get { return code2Time; }
            set { code2Time = value; RaisePropertyChanged("Code2Time"); }
        }

        public string BindingInfo
        {
            get { return bindingInfo; }
            set { bindingInfo = value; RaisePropertyChanged("BindingInfo"); }
        }
        #endregion

        #region 产品统计
        /// <summary>
        /// Neither setter raises PropertyChanged; LoadCharts clears and refills the existing
        /// instances instead of replacing them.
        /// </summary>
        public List<string> ProductionHourList { get => productionHourList; set => productionHourList = value; }
        public SeriesCollection ModelStatistics { get => modelStatistics; set => modelStatistics = value; }
        #endregion

        /// <summary>
        /// Holds the binding records for the view; LoadData rebuilds it on the UI thread.
        /// </summary>
        ObservableCollection<ReaderInfo> listItems = new ObservableCollection<ReaderInfo>();

        public ObservableCollection<ReaderInfo> ListItems
        {
            get
            {
                return listItems;
            }
            set
            {
                listItems = value;
                RaisePropertyChanged("ListItems");
            }
        }
        /// <summary>
        /// 加载统计数据
        /// </summary>
        private async void LoadCharts()
        {
            try
            {
                // This blocks on .Result inside an async void method. Any failure, including an
                // empty or unavailable service, is logged by the catch, which leaves the previous
                // chart in place.
                List<CodeBindCharts> listCharts = _codeBindingRecordServices.QueryCharts().Result;
                // A null or empty result leaves the old chart as it is. Otherwise rows are grouped
                // by the text between the first two commas of BoxName, and Amount is summed per
                // group.
                if(listCharts != null && listCharts.Count > 0)
                {
                    //根据型号编号统计数量
                    IEnumerable<CodeBindCharts> resultGroup = listCharts.GroupBy(m=>GetSubstringBetweenCommas(m.BoxName)).Select(g => new CodeBindCharts
                    {
                        BoxName = g.Key,
                        Amount = g.Sum(m => m.Amount)
                    });
                    // resultGroup is lazy, so the grouping actually runs here on the UI thread,
                    // while the foreach below enumerates it.
                    Application.Current.Dispatcher.Invoke(() =>
                    {

                        ProductionHourList.Clear();
                        ModelStatistics.Clear();

                        ChartValues<ObservablePoint> values = new ChartValues<ObservablePoint>();

                        // i is the column's x position; the total becomes one extra column after
                        // the groups. For example, groups of 5 and 3 give points (0,5), (1,3),
                        // (2,8).
                        int i = 0;
                        double total = 0.0;

                        //生成图形含总数
                        foreach (CodeBindCharts item in resultGroup)
                        {
                            ProductionHourList.Add(item.BoxName);
                            values.Add(new ObservablePoint(i, item.Amount));
                            total += item.Amount;
                            i++;
                        }
                        ProductionHourList.Add("合计");
                        values.Add(new ObservablePoint(i, total));

                        // A single column series holds both the per-model counts and the total.
                        ColumnSeries dataCharts = new ColumnSeries
                        {
                            DataLabels = true,
                            Title = "型号",
                            Values = values,
                            Foreground = Brushes.White

                        };
                        ModelStatistics.Add(dataCharts);
                    });
                    
                }
            }
            catch (Exception ex)
            {
                logHelper.Error("加载统计数据异常", ex);
            }
        }
        /// <summary>
        /// Returns the text between the first and second commas. "A,B,C" gives "B", "A,,C" gives
        /// "", and "A,B" or null gives null, so such names fall into a null group.
        /// </summary>
        private static string GetSubstringBetweenCommas(string input)
        {
            if (input == null)
                return null;

            int firstCommaIndex = input.IndexOf(',');
            if (firstCommaIndex != -1)
            {
                int secondCommaIndex = input.IndexOf(',', firstCommaIndex + 1);
                if (secondCommaIndex != -1)
                {
                    return input.Substring(firstCommaIndex + 1, secondCommaIndex - firstCommaIndex - 1);
                }
            }
            return null;
        }
        /// <summary>
        /// 根据条件查询返回结果列表
        /// </summary>
        public async void LoadData()
        {
            // The query runs on the thread pool, and the collection is changed only through the
            // dispatcher.
            await Task.Run(() =>
            {

                List<CodeBindingRecord> resultlist = _codeBindingRecordServices.QueryByTime();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ListItems.Clear();
                    foreach (CodeBindingRecord info in resultlist)
                    {
                        // Each row is inserted at the top and numbered by the count before it was
                        // added. For records r1, r2, r3 the list shows r3 (No 3), r2 (No 2), r1
                        // (No 1).
                        ListItems.Insert(0,new ReaderInfo
                        {
                            No = ListItems.Count + 1,
                            ShellCode = info.BoxCode,
                            LinerCode = info.LinerCode,
                            BindingResult = info.BindingResult,
                            RecordTime1 = info.RecordTime1.ToString()
                        });
                    }

                });
            });
        }
        #region 壳胆绑定

        /// <summary>
        /// 绑定内胆与壳体
        /// </summary>
        /// <param name="code1"></param>
        /// <param name="code2"></param>
        public void BindingCode(string code1, string code2)
        {
            try
            {
                //箱体、内胆绑定
                bool bindingFlag = false;
                // Both codes must be exactly 21 characters long. A null code throws here and ends
                // in the catch block below.
                if(code1.Length != 21 || code2.Length != 21)
                {
                    //绑定失败
                    speechStr.SpeakAsync(CodeTail(code1) + "扫码失败");
                    RefreshAndWriteLog("条码位数不对,扫描错误", true);
                    return;
                }

                RefreshAndWriteLog("开始绑定箱体码:" + code1 + "内胆码:" + code2);
                //从箱体码截取型号编码需要从第8位开始取10位
                BaseMaterialInfo materialInfo = _materialInfoService.GetMaterialInfoByType(code1.Substring(7, 10));
                // materialInfo is null when the model code is unknown. The insert path passes it
                // to the service as is, while the update path stores an empty BoxName.
                CodeBindingRecord recordInfo = _codeBindingRecordServices.QueryByShell(code1);
                //绑定记录为null则插入一条记录，不是null则更新
                if (recordInfo == null)
                {
                    RefreshAndWriteLog("开始绑定壳胆,箱体码" + code1 + ",内胆码" + code2);
                    bindingFlag = _codeBindingRecordServices.BindingCode(code1, code2, materialInfo);
                }
                else
                {
                    RefreshAndWriteLog("更新绑定壳胆,箱体码" + code1 + " ,内胆码 " + code2);
                    if (materialInfo == null)
                    {
                        recordInfo.BoxName = "";
                    }
                    else
                    {
                        recordInfo.BoxName = materialInfo.MaterialName;
                    }
                    recordInfo.BoxCode = code1;
                    recordInfo.LinerCode = code2;
                    recordInfo.RecordTime1 = DateTime.Now;
                    recordInfo.BindingResult = "成功";
                    recordInfo.Position1 = 1;
                    bindingFlag = _codeBindingRecordServices.Update(recordInfo);
                }
                if (bindingFlag)
                {
                    RefreshAndWriteLog("箱体码：" + code1 + "与SN码：" + code2 + " 绑定成功");
                    // code2 is 21 characters long here, so Substring(18) speaks its last three
                    // characters.
                    speechStr.SpeakAsync(code2.Substring(18) + "绑定成功");
                    //绑定成功 自动完成任务
                    List<RealTaskInfo> taskInfos = GetTaskInfoByTaskStatus(appConfig.shellStoreCode, code1.Substring(7, 10), 3);
                    if (taskInfos != null && taskInfos.Count > 0)
                    {
                        // The task with the latest createTime is the one completed.
                        taskInfos = taskInfos.OrderByDescending(x => x.createTime).ToList();
                        //默认是没有执行的任务中选一个最新的返回
                        RealTaskInfo realTaskInfo = taskInfos.First();
                        // The plan is updated before the task is deleted, and RefreshChartsEvent
                        // is raised only when a task was found.
                        outStoreBusiness.UpdatePlanInfo(realTaskInfo.planCode);
                        //删除真实任务
                        _taskInfoService.DeleteTaskInfoById(realTaskInfo.objId);
                        RefreshChartsEvent?.Invoke();
                    }
                    // This runs on the thread-pool thread inside bindingLock. LoadCharts blocks
                    // until it finishes, and its UI changes go through Dispatcher.Invoke.
                    LoadData();
                    LoadCharts();
                }
                else
                {
                    // A failure from the insert or update shows a red message and speaks the liner
                    // code's last three characters.
                    RefreshAndWriteLog("箱体码：" + code1 + "与SN码：" + code2 + " 绑定失败", true);
                    speechStr.SpeakAsync(code2.Substring(18) + "绑定失败");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, with the message text and no stack trace; the screen
                // message and speech do not change.
                logHelper.Error(CodeTail(code2) + "绑定异常" + ex.Message);
            }

        }

        /// <summary>
        /// Returns the part from index 18 onward when the code is longer than 18 characters, the
        /// whole code when it is shorter, and an empty string for null.
        /// </summary>
        private static string CodeTail(string code)
        {
            if (code == null)
                return string.Empty;
            return code.Length > 18 ? code.Substring(18) : code;
        }

        /// <summary>
        /// 根据任务状态获取没有执行的任务
        /// </summary>
        /// <param name="taskStatus"></param>
        /// <returns></returns>
        private List<RealTaskInfo> GetTaskInfoByTaskStatus(string storeCode, string materialType, int taskStatus = 3)
        {
            List<RealTaskInfo> taskInfos = null;
            try
            {
                // The fixed argument 2 and taskStatus are passed to the service as given, and the
                // result is then filtered by materialType. If this throws, the method returns
                // null, and the caller checks for that.
                taskInfos = _taskInfoService.GetTaskInfosByTaskStatus(new string[] { storeCode }, 2, taskStatus);
                //过滤物料编码一致的数据
                taskInfos = taskInfos.Where(x => x.materialType == materialType).ToList();
            }
            catch (Exception ex)
            {
                logHelper.Error("根据任务状态获取执行中的任务异常", ex);
            }
            return taskInfos;
        }
        #endregion

        /// <summary>
        /// The event is static, so it is shared by all instances; it is raised with ?.Invoke, so
        /// having no subscribers is allowed.
        /// </summary>
        public delegate void RefreshCharts();
        public static event RefreshCharts RefreshChartsEvent;
    }
}
