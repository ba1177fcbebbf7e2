/*
 * Backs the assembly-plan page: a grid of plans being executed, a header for the running plan,
 * completion totals, and two column charts. Page commands move, delete or pass down a plan through
 * the AssemblyPlanBusiness singleton. Events from that business, from OutStoreBusiness and from
 * BindingPageViewModel push new plan lists, header resets and chart redraws back in. The
 * constructor wires the commands and handlers and loads the work-time list used as chart hours,
 * then calls Init to draw the charts and find the running plan. Data is fetched on worker threads,
 * and chart collections are changed through the WPF dispatcher.
 */
using Talberio.Scada.Business;
using Talberio.Scada.Model.domain;
using Talberio.Scada.UI.Page.AssemblyPlan;
using Talberio.Scada.UI.Page.InventoryInfo;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HighWayIot.Common;
using HighWayIot.Config;
using HighWayIot.Log4net;
using HighWayIot.Repository.service;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Talberio.Scada.UI.viewModel.AssemblyPlan
{
    public class AssemblyPlanViewModel : ViewModelBase
    {
        #region 数据实例：业务实例
        /// <summary>
        /// Shared singleton whose autoFlag holds the on/off state of automatic pass-down;
        /// AutoSendCommand reads and flips it.
        /// </summary>
        private AssemblyPlanBusiness assemblyPlanBusiness = AssemblyPlanBusiness.Instance;
        private AppConfig appConfig = AppConfig.Instance;
        StringChange stringChange = StringChange.Instance;
        OutStoreBusiness outStoreBusiness = OutStoreBusiness.Instance;
        /// <summary>
        /// Work-time slots, loaded in the constructor and reloaded by RefreshHourAmountAsync; each
        /// slot's start hour becomes one label of the hourly chart.
        /// </summary>
        public List<WorkTime> listTime = null;
        RegisterServices registerServices = RegisterServices.Instance;
        /// <summary>
        /// Resolved from RegisterServices in the constructor; it stays null until then.
        /// </summary>
        readonly IBaseBomInfoService _baseBomInfoServices = null;
        #endregion

        #region 字段
        private string stationName = string.Empty;
        private string orderCode = string.Empty;
        private string planCode = string.Empty;
        private string productModel = string.Empty;
        private string beginTime = string.Empty;
        private string autoSendContent = string.Empty;
        /// <summary>
        /// Hourly output chart; RefreshHourAmountAsync clears and refills this same instance
        /// instead of replacing it.
        /// </summary>
        private SeriesCollection achievement = new SeriesCollection();
        /// <summary>
        /// Per-material chart; RefreshMaterialStatsAsync clears and refills this same instance.
        /// </summary>
        private SeriesCollection modelStatistics = new SeriesCollection();
        /// <summary>
        /// Hour labels, matched by index to the points in Achievement.
        /// </summary>
        private List<string> productionHourList = new List<string>();
        private int planAmount = 0;
        private int no;
        private ObservableCollection<ExecutePlanInfo> planInfoDataGrid;
        /// <summary>
        /// Material labels, matched by index to the values in ModelStatistics; a new list is
        /// assigned on each refresh.
        /// </summary>
        private List<string> materialNameList;
        /// <summary>
        /// Backing fields for the gauge; RefreshStatisticsGauge computes DiffAmount from planAmount
        /// and complateAmout directly.
        /// </summary>
        public int complateAmout;
        public int diffAmount;
        public string compleRoution;
        #endregion

        #region  属性
        public int NO
        {
            get { return no; }
            set
            {
                no = value;
                this.RaisePropertyChanged("NO");
            }
        }

        public string StationName
        {
            get { return stationName; }
            set
            {
                stationName = value;
                this.RaisePropertyChanged("StationName");
            }
        }
        public string OrderCode
        {
            get { return orderCode; }
            set
            {
                orderCode = value;
                this.RaisePropertyChanged("OrderCode");
            }
        }
        public string PlanCode
        {
            get { return planCode; }
            set
            {
                planCode = value;
                this.RaisePropertyChanged("PlanCode");
            }
        }
        public string ProductModel
        {
            get { return productModel; }
            set
            {
                productModel = value;
                this.RaisePropertyChanged("ProductModel");
            }
        }
        public string BeginTime
        {
            get { return beginTime; }
            set
            {
                beginTime = value;
                this.RaisePropertyChanged("BeginTime");
            }
        }
        public string AutoSendContent
        {
            get { return autoSendContent; }
            set
            {
                autoSendContent = value;
                this.RaisePropertyChanged("AutoSendContent");
            }
        }
        public ObservableCollection<ExecutePlanInfo> PlanInfoDataGrid
        {
            get { return planInfoDataGrid; }
            set
            {
                planInfoDataGrid = value;
                this.RaisePropertyChanged(() => this.PlanInfoDataGrid);
            }
        }

        /// <summary>
        /// The setter raises no change notification, so the chart only updates through changes to
        /// the series inside this instance.
        /// </summary>
        public SeriesCollection Achievement
        {
            get { return achievement; }
            set { achievement = value; }
        }

        public SeriesCollection ModelStatistics
        {
            get { return modelStatistics; }
            set { modelStatistics = value; }
        }

        public List<string> ProductionHourList
        {
            get { return productionHourList; }
            set { productionHourList = value; }
        }
        /// <summary>
        /// Like the chart properties, this setter raises no change notification, even though
        /// RefreshMaterialStatsAsync assigns a new list here.
        /// </summary>
        public List<string> MaterialNameList
        {
            get { return materialNameList; }
            set { materialNameList = value; }
        }
        public int PlanAmount
        {
            get { return planAmount; }
            set
            {
                planAmount = value;
                this.RaisePropertyChanged("PlanAmount");
            }
        }
        public int ComplateAmout
        {
            get { return complateAmout; }
            set
            {
                complateAmout = value;
                this.RaisePropertyChanged("ComplateAmout");
            }
        }
        public int DiffAmount
        {
            get { return diffAmount; }
            set
            {
                diffAmount = value;
                this.RaisePropertyChanged("DiffAmount");
            }
        }
        public string CompleRoution
        {
            get { return compleRoution; }
            set
            {
                compleRoution = value;
                this.RaisePropertyChanged("CompleRoution");
            }
        }
        #endregion

        #region 命令（点击事件）
        /// <summary>
        /// The object-typed commands receive the plan code of a grid row as their parameter.
        /// </summary>
        public RelayCommand<object> MoveUpCommand { get; set; }
        public RelayCommand<object> MoveDownCommand { get; set; }
        public RelayCommand<object> DeletePlanCommand { get; set; }
        public RelayCommand<object> NextPassCommand { get; set; }
        public RelayCommand PlanInfoEditCommand { get; set; }
        public RelayCommand MaterialStatisticsCommand { get; set; }
        public RelayCommand AutoSendCommand { get; set; }
        #endregion
        #region 方法 
        /// <summary>
        /// The service must be resolved before getWorkTime is called; .Result blocks the
        /// constructor until the work times arrive. Init runs only after the event handlers are
        /// attached.
        /// </summary>
        public AssemblyPlanViewModel()
        {
            MoveUpCommand = new RelayCommand<Object>((obj) => MoveUp(obj));
            MoveDownCommand = new RelayCommand<Object>((obj) => MoveDown(obj));
            DeletePlanCommand = new RelayCommand<Object>((obj) => DeletePlan(obj));
            NextPassCommand = new RelayCommand<Object>((obj) => NextPass(obj));
            _baseBomInfoServices = registerServices.GetService<IBaseBomInfoService>();
            listTime = _baseBomInfoServices.getWorkTime().Result;
            PlanInfoEditCommand = new RelayCommand(PlanInfoEdit);
            MaterialStatisticsCommand = new RelayCommand(MaterialStatistics);
            //自动下达
            AutoSendCommand = new RelayCommand(
                () =>
                {
                    // When auto mode is off, a click sets the flag and runs AutomaticDownpass on a
                    // worker thread. When it is on, a click only clears the flag. In both cases
                    // the button text shows the action the next click will take.
                    if (assemblyPlanBusiness.autoFlag)
                    {
                        assemblyPlanBusiness.autoFlag = false;
                        AutoSendContent = "自动下发";
                    }
                    else
                    {
                        assemblyPlanBusiness.autoFlag = true;
                        Task.Run(() =>
                        {
                            assemblyPlanBusiness.AutomaticDownpass();
                        });
                        AutoSendContent = "关闭";
                    }
                });
            //绑定刷新看板委托事件
            assemblyPlanBusiness.RefreshExecutePlanInfoEvent += RefreshDataGrid;
            // Plan lists raised by the business go to RefreshDataGrid, a finished out-store
            // operation resets the header through RefreshPlanInfoDataGrid, and the binding page
            // triggers chart redraws.
            outStoreBusiness.RefreshAssemblyPlanInitEvent += RefreshPlanInfoDataGrid;
            BindingPageViewModel.RefreshChartsEvent += RefreshCharts;
            Init();
            // Set after Init so that the button starts in the off state.
            AutoSendContent = "自动下发";
        }

        /// <summary>
        /// 执行计划数据表上移操作
        /// </summary>
        /// <param name="obj">上移的计划编号</param>
        public void MoveUp(object obj)
        {
            string planCode = obj as string;
            // The business gets a snapshot list of the grid rows, not the bound collection, so
            // nothing here changes the grid directly.
            assemblyPlanBusiness.ExecutePlanInfo_MoveUp(planInfoDataGrid.ToList(), planCode);
        }
        /// <summary>
        /// 执行计划数据表下移操作
        /// </summary>
        /// <param name="obj">下移的计划编号</param>
        public void MoveDown(object obj)
        {
            string planCode = obj as string;
            // Same as MoveUp: a copy of the rows and the chosen plan code go to the business.
            assemblyPlanBusiness.ExecutePlanInfo_MoveDown(planInfoDataGrid.ToList(), planCode);
        }
        /// <summary>
        /// 执行计划数据表删除操作
        /// </summary>
        /// <param name="obj">删除的计划编号</param>
        public void DeletePlan(object obj)
        {
            // A non-string command parameter becomes null here and is passed on as such.
            string planCode = obj as string;
            // On success, the header fields are cleared only when the deleted plan is the one
            // they show.
            var flag = assemblyPlanBusiness.ExecutePlanInfo_Delete(planCode);
            if (flag)
            {
                if (planCode == this.PlanCode)
                {
                    this.OrderCode = string.Empty;
                    this.PlanCode = string.Empty;
                    this.ProductModel = string.Empty;
                    this.BeginTime = string.Empty;
                }
                MessageBox.Show("执行计划删除成功", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
            else
            {
                MessageBox.Show("执行计划删除失败", "提示", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        /// <summary>
        /// 执行计划数据表NextPass操作
        /// </summary>
        /// <param name="obj">下发的计划编号</param>
        public void NextPass(object obj)
        {
            string txtPlanCode = obj as string;
            // Compares against the field planCode, which holds the plan currently shown in the
            // header. If that plan is "P1" and "P1" is passed down again, the message box appears
            // and nothing is sent.
            if (txtPlanCode == planCode)
            {
                MessageBox.Show("该计划正在执行中，请勿重复下传", "提示", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }
            // The currently running plan code goes with the new one. A non-null result becomes the
            // new header.
            var executePlanInfo = assemblyPlanBusiness.ExecutePlanInfo_NextPass(txtPlanCode, this.planCode);
            if (executePlanInfo != null)
            {
                RefreshPlanExecute(executePlanInfo);
                MessageBox.Show("执行计划已下达", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
            else
            {
                MessageBox.Show("执行计划下达失败", "提示", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        /// <summary>
        /// 刷新所有在执行计划；
        /// </summary>
        /// <param name="executePlanInfos"></param>
        public void RefreshDataGrid(List<ExecutePlanInfo> executePlanInfos)
        {
            // A new collection replaces the old one, so the grid is notified once for the whole
            // list. For null input the grid ends up empty, and RefreshStatisticsGauge then leaves
            // the totals unchanged.
            this.PlanInfoDataGrid = new ObservableCollection<ExecutePlanInfo>();
            if (executePlanInfos != null)
            {
                executePlanInfos.ForEach(executePlanInfo =>
                {
                    this.PlanInfoDataGrid.Add(executePlanInfo);
                });
            }
            RefreshStatisticsGauge(executePlanInfos);
        }

        /// <summary>
        /// 人工完成出库操作之后，刷新可执行计划看板，重新设置当前执行计划
        /// </summary>
        private void RefreshPlanInfoDataGrid(int isFlag = 0)
        {
            // isFlag 1 and 2 keep the button text in step with auto mode when the change comes
            // from out-store logic; the default 0 leaves the text as it is.
            if (isFlag == 1)
            {
                AutoSendContent = "关闭";
            }
            else if (isFlag == 2)
            {
                AutoSendContent = "自动下发";
            }
            // The header is cleared first, then refilled with the running plan, if any.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.OrderCode = string.Empty;
                this.PlanCode = string.Empty;
                this.ProductModel = string.Empty;
            });
            // Not awaited: the header is refilled later on a worker thread, after this method has
            // returned.
            RefreshExecutePlanAsync();
            
        }

        public void Init()
        {
            // Both calls start background work and return before it finishes, so Init does not
            // wait for the charts or the header.
            RefreshCharts();
            RefreshExecutePlanAsync();
        }

        /// <summary>
        /// 打开执行计划下达编辑界面
        /// </summary>
        private void PlanInfoEdit()
        {
            PlanInfoEditWindow win = new PlanInfoEditWindow();
            win.ShowDialog();
        }

        /// <summary>
        /// 物料统计窗口
        /// </summary>
        private void MaterialStatistics()
        {
            MaterialStatisticsWindow win = new MaterialStatisticsWindow();
            win.ShowDialog();
        }

        /// <summary>
        /// 刷新当前计划执行
        /// </summary>
        /// <param name="planInfo"></param>
        private void RefreshPlanExecute(ExecutePlanInfo planInfo)
        {
            // The station name comes from configuration, not from the plan.
            StationName = appConfig.stationName;
            OrderCode = planInfo.orderCode;
            PlanCode = planInfo.executePlanCode;
            ProductModel = planInfo.materialName;
            // beginTime is cast to DateTime and shown to the second on a 24-hour clock.
            BeginTime = ((DateTime)planInfo.beginTime).ToString("yyyy-MM-dd HH:mm:ss");
        }
        /// <summary>
        /// 刷新正在执行计划
        /// </summary>
        /// <returns></returns>
        private async Task RefreshExecutePlanAsync()
        {
            await Task.Run(() =>
            {
                // 获取执行计划信息集合
                var executePlanInfos = assemblyPlanBusiness.GetEexecutePlanInfosByProductLineCode();
                if (executePlanInfos != null)
                {
                     // Only plans with executeStatus 2 are kept. Of those, the one with the lowest
                     // executeOrder fills the header, so orders 3 and 1 pick order 1. If none
                     // remain, the header keeps its current values.
                     executePlanInfos = executePlanInfos.Where(x => x.executeStatus == 2).ToList();
                    if (executePlanInfos.Count > 0)
                    {
                        // 按执行顺序排序并获取第一个元素
                        var firstPlanInfo = executePlanInfos.OrderBy(x => x.executeOrder).First();
                        this.RefreshPlanExecute(firstPlanInfo);
                    }
                }
            });
        }

        /// <summary>
        /// 刷新完成率、差异数量
        /// </summary>
        /// <param name="planInfos"></param>
        private async void RefreshStatisticsGauge(List<ExecutePlanInfo> planInfos)
        {
            if (planInfos != null)
            {
                if (planInfos.Count > 0)
                {
                    //计算计划总数量
                    this.PlanAmount = stringChange.ParseToInt(planInfos.Sum(x => x.planAmount).ToString());
                    //计算完成数量
                    this.ComplateAmout = stringChange.ParseToInt(planInfos.Sum(x => x.completeAmount).ToString());
                    // 计算差异数量
                    this.DiffAmount = planAmount - complateAmout;
                    // 计算完成率
                    double completionRate = ((double)this.ComplateAmout / this.PlanAmount) * 100;
                    // 设置CompleRoution为完成率，保留一位小数
                    this.CompleRoution = completionRate.ToString("0.0");
                }
                else
                {
                    // An empty list resets the numbers to zero and blanks the rate text.
                    this.PlanAmount = 0;
                    this.ComplateAmout = 0;
                    this.DiffAmount = 0;
                    this.CompleRoution = string.Empty;
                }
            }
        }

        /// <summary>
        /// 刷新图表
        /// </summary>
        public async void RefreshCharts()
        {
            // Awaited one after the other, so the hourly chart starts loading only after the
            // material chart has finished.
            await RefreshMaterialStatsAsync();
            await RefreshHourAmountAsync();
        }

        /// <summary>
        /// 刷新物料类型统计(饼图)
        /// </summary>
        /// <returns></returns>
        private async Task RefreshMaterialStatsAsync()
        {
            try
            {
                await Task.Run(() =>
                {
                    // Fetched on a worker thread; the bound chart collections are then changed on
                    // the UI thread through the dispatcher.
                    var materialStats = assemblyPlanBusiness.GetMaterialStats();
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (materialStats != null)
                        {
                            ModelStatistics.Clear();
                            MaterialNameList = new List<string>();
                            ChartValues<double> vs = new ChartValues<double>();
                            // Each row is read dynamically through MATERIAL_NAME and
                            // PRODUCT_AMOUNT. The label and the value are appended together, so
                            // index i of MaterialNameList labels value i.
                            foreach (dynamic x in materialStats)
                            {
                                MaterialNameList.Add(GetTextBetweenCommas(x.MATERIAL_NAME));
                                vs.Add(Convert.ToDouble(x.PRODUCT_AMOUNT));
                            }
                            // One column series carries the values for all materials.
                            ColumnSeries pie = new ColumnSeries();
                            pie.DataLabels = true;
                            pie.Title = "型号";
                            pie.Values = vs;
                            pie.Foreground = Brushes.White;
                            ModelStatistics.Add(pie);
                        }
                    });
                });
            }
            catch (Exception ex)
            {
                // Any exception from the fetch or the chart build is logged by message only, and
                // the chart keeps whatever state it had reached.
                LogHelper.Instance.Error(ex.Message.ToString());
            }
        }

        /// <summary>
        /// 型号/规格 获取两个逗号之间的内容
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        static string GetTextBetweenCommas(string input)
        {
            // Captures the first non-empty run of text between two commas: "X,Y,Z" gives "Y".
            // Input with fewer than two commas, or "A,,B" where no such run exists, gives an empty
            // string.
            string pattern = @",([^,]+),";
            Regex regex = new Regex(pattern);
            Match match = regex.Match(input);

            if (match.Success)
            {
                return match.Groups[1].Value;
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 刷新成品制成小时统计(柱状图)
        /// </summary>
        /// <returns></returns>
        private async Task RefreshHourAmountAsync()
        {
            await Task.Run(() =>
            {
                // The work times are reloaded on every refresh, and .Result blocks this worker
                // thread until they arrive. A null list leaves both chart collections untouched.
                listTime = _baseBomInfoServices.getWorkTime().Result;
                if (listTime == null) return;
                var hourAmount = assemblyPlanBusiness.GetHourAmount();
                if (hourAmount != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ProductionHourList.Clear();
                        Achievement.Clear();
                        ChartValues<ObservablePoint> vs = new ChartValues<ObservablePoint>();
                        foreach (var item in listTime)
                        {
                            // One label per slot, in the order of listTime, holding only the hour
                            // of the slot's start time.
                            ProductionHourList.Add(item.startTime.Hour.ToString());
                        }
                        int index = 0;
                        foreach (var item in ProductionHourList)
                        {
                            // Each label is compared with PRODUCT_HOUR parsed as an integer, and
                            // the first matching row is used. For slots starting at 8, 9 and 10
                            // with data only for 8 and 10, the points are (0, a), (1, 0) and (2,
                            // b).
                            dynamic hourProductAmount = hourAmount.Where(x => int.Parse(((dynamic)x).PRODUCT_HOUR) == int.Parse(item)).FirstOrDefault();
                            if (hourProductAmount != null)
                            {
                                vs.Add(new ObservablePoint(index, Convert.ToDouble(hourProductAmount.PRODUCT_AMOUNT)));
                            }
                            else
                            {
                                // Hours with no production row still get a zero point, so the
                                // points stay aligned with the labels by index.
                                vs.Add(new ObservablePoint(index, 0));
                            }
                            index++;
                        }

                        // A single column series holds all hourly points and is added to the
                        // cleared Achievement collection.
                        ColumnSeries pie = new ColumnSeries();
                        pie.DataLabels = true;
                        pie.Title = "小时产量";
                        pie.Values = vs;
                        pie.Foreground = Brushes.White;
                        Achievement.Add(pie);
                    });
                }
            });
        }
        #endregion
    }
}
