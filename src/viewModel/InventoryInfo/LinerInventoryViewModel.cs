/*
 * Shows the liner store's lanes and lets the operator change a lane's flags, view its stock or
 * send one item out. Each lane operation passes appConfig.linerStoreCode and the lane code from
 * the command parameter to a business singleton. On success it reloads the lanes through Query and
 * shows a message box that closes after three seconds. Query refills the single spaceItems
 * collection that Shapes exposes, at construction and whenever one of four subscribed events
 * fires. The detail grid is rebuilt separately by SpaceDetail.
 */
using Talberio.Scada.Business;
using Talberio.Scada.UI.Page.InventoryInfo;
using Talberio.Scada.Model.domain;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HighWayIot.Config;
using HighWayIot.Log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Runtime.InteropServices; // 引入命名空间

namespace Talberio.Scada.UI.viewModel.InventoryInfo
{
    public class LinerInventoryViewModel : ViewModelBase
    {


        // DLL引入声明
        [DllImport("user32.dll", EntryPoint = "MessageBoxTimeoutA")]
        public static extern int MessageBoxTimeoutA(IntPtr hWnd, string msg, string Caps, int type, int Id, int time);
        /// <summary>
        /// One collection for the whole life of the view model; Query clears and refills it in
        /// place instead of replacing it.
        /// </summary>
        private ObservableCollection<BaseSpaceInfo> spaceItems = new ObservableCollection<BaseSpaceInfo>();
        private ObservableCollection<BaseSpaceDetail> spaceDetailDataGrid;
        private InventoryInfoBusiness inventoryInfoBusiness = InventoryInfoBusiness.Instance;
        private OutStoreBusiness outStoreBusiness = OutStoreBusiness.Instance;
        private InStoreBusiness inStoreBusiness = InStoreBusiness.Instance;
        private AppConfig appConfig = AppConfig.Instance;
        private InStoreTaskHandle taskHandle = InStoreTaskHandle.Instance;

        public LinerInventoryViewModel()
        {
            SubmitCommand = new RelayCommand<string>((obj) => SubmitCommandExecute(obj), false);
            UpdateInStoreFlagCommand = new RelayCommand<object>((obj) => UpdateInStoreFlag(obj), false);
            UpdateOutStoreFlagCommand = new RelayCommand<object>((obj) => UpdateOutStoreFlag(obj), false);
            UpdateUnusualFlagCommand = new RelayCommand<object>((obj) => UpdateUnusualFlag(obj), false);
            UpdateSpaceStatusCommand = new RelayCommand<object>((obj) => UpdateSpaceStatus(obj), false);
            SpaceDetailCommand = new RelayCommand<object>((obj) => SpaceDetail(obj), false);
            OutOnlyOneCommand = new RelayCommand<object>((obj) => OutOnlyOne(obj), false);
            // Events from the outbound, inbound and task-handling singletons and from
            // SelectTypeViewModel all trigger a lane reload; the constructor then loads the lanes
            // once itself.
            outStoreBusiness.RefreshStoreStockEvent += new OutStoreBusiness.RefreshStoreStock(Query);
            SelectTypeViewModel.RefreshLinerPageEvent += new SelectTypeViewModel.RefreshLinerPage(Query);
            inStoreBusiness.RefreshInStoreTaskEvent += new InStoreBusiness.RefreshInStoreTask(RefreshSpaceInfo);
            taskHandle.RefreshLinerStockEvent += new InStoreTaskHandle.RefreshLinerStock(Query);
            Query();
        }
        public RelayCommand<string> SubmitCommand { get; set; }

        /// <summary>
        /// Opens the SelectType dialog for the clicked lane code; ShowDialog blocks until it
        /// closes, and any reload comes through RefreshLinerPageEvent rather than from here.
        /// </summary>
        private void SubmitCommandExecute(string spaceCode)
        {
            SelectType selectType = new SelectType(1, spaceCode);
            selectType.ShowDialog();
        }

        public ObservableCollection<BaseSpaceInfo> _shapes;

        public ObservableCollection<BaseSpaceInfo> Shapes
        {
            get { return _shapes; }
            set
            {
                _shapes = value;
                RaisePropertyChanged("Shapes");
            }
        }


        /// <summary>
        /// 货道详情表格
        /// </summary>
        public ObservableCollection<BaseSpaceDetail> SpaceDetailDataGrid
        {
            get
            {
                return this.spaceDetailDataGrid;
            }

            set
            {
                this.spaceDetailDataGrid = value;
                base.RaisePropertyChanged(() => this.SpaceDetailDataGrid);
            }
        }
        public RelayCommand<object> UpdateInStoreFlagCommand { get; set; }
        public RelayCommand<object> UpdateOutStoreFlagCommand { get; set; }
        public RelayCommand<object> UpdateUnusualFlagCommand { get; set; }
        public RelayCommand<object> UpdateSpaceStatusCommand { get; set; }
        public RelayCommand<object> SpaceDetailCommand { get; set; }
        public RelayCommand<object> OutOnlyOneCommand { get; set; }

        #region CommandAction

        /// <summary>
        /// 查询货道信息
        /// </summary>
        private async Task Query()
        {
            // Task.Run only queues the work onto the dispatcher, so the fetch and the collection
            // update run on the UI thread, and the returned task completes once the work is
            // queued, not when the lanes are loaded.
            await Task.Run(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    List<BaseSpaceInfo> baseSpaces = inventoryInfoBusiness.GetSpaceInfos(appConfig.linerStoreCode);
                    // A null result leaves the lanes as they were; an empty list clears them.
                    if (baseSpaces != null)
                    {
                        if (spaceItems.Count > 0)
                        {
                            spaceItems.Clear();
                        }
                        foreach (BaseSpaceInfo item in baseSpaces)
                        {
                            spaceItems.Add(item);
                        }
                        // After the first load Shapes already holds spaceItems, so this mainly
                        // raises the change notification; the collection's own events carry the
                        // added and removed items.
                        Shapes = spaceItems;
                    }
                }));
            });

        }

        #region 字符串截取

        static string GetSubstringBetweenCommas(string input)
        {
            if (input == null) return null;

            // 找到第一个逗号
            int firstCommaIndex = input.IndexOf(',');

            // 如果没有逗号，返回null
            if (firstCommaIndex == -1)
            {
                return null;
            }

            // 找到第二个逗号
            int secondCommaIndex = input.IndexOf(',', firstCommaIndex + 1);

            // 如果不存在第二个逗号，返回null
            if (secondCommaIndex == -1)
            {
                return null;
            }

            // 提取并返回两个逗号之间的字符串
            return input.Substring(firstCommaIndex + 1, secondCommaIndex - firstCommaIndex - 1);
        }


        /// <summary>
        /// Returns everything after the first comma: "A01,Liner,50L" gives "Liner,50L", "A01,"
        /// gives "" and text without a comma gives "". The input must not be null, since IndexOf is
        /// called on it directly.
        /// </summary>
        public static string GetStringAfterFirstComma(string input)
        {
            // 找到第一个逗号的索引位置
            int firstCommaIndex = input.IndexOf(',');

            // 如果没有逗号，返回空字符串
            if (firstCommaIndex == -1)
            {
                return "";
            }

            // 从第一个逗号之后开始截取字符串
            string result = input.Substring(firstCommaIndex + 1);
            return result;
        }


        #endregion
        /// <summary>
        /// 界面货道信息实时刷新
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="isFinish"></param>
        private void RefreshSpaceInfo(object obj = null, bool isFinish = true)
        {
            // Both parameters are ignored; the signature only has to match
            // InStoreBusiness.RefreshInStoreTask so that each firing of that event reloads the
            // lanes.
            Query();
        }
        /// <summary>
        /// 更新货道入库锁定状态
        /// </summary>
        /// <param name="obj"></param>
        private void UpdateInStoreFlag(object obj)
        {
            // The lane code comes from the command parameter; a non-string parameter becomes null
            // and is still passed to the business call.
            string spaceCode = obj as string;
            bool result = inventoryInfoBusiness.UpdateInStoreFlag(appConfig.linerStoreCode, spaceCode);
            // The reload is queued first, and the box then blocks this handler until the operator
            // closes it or 3000 ms pass.
            if (result)
            {
                Query();
                MessageBoxTimeoutA(IntPtr.Zero, "货道入库状态修改成功，3秒后关闭提示", "提示", 0, 0, 3000);
            }
            else
            {
                // A failure shows a modal box on the default desktop and does not reload, so the
                // lanes keep their previous flags.
                MessageBox.Show("货道入库状态修改失败", "提示", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }

        }

        /// <summary>
        /// 更新货道出库锁定状态
        /// </summary>
        /// <param name="obj"></param>
        private void UpdateOutStoreFlag(object obj)
        {
            string spaceCode = obj as string;
            // Same flow as the inbound flag, against the outbound lock.
            bool result = inventoryInfoBusiness.UpdateOutStoreFlag(appConfig.linerStoreCode, spaceCode);
            if (result)
            {
                Query();
                MessageBoxTimeoutA(IntPtr.Zero, "货道出库状态修改成功，3秒后关闭提示", "提示", 0, 0, 3000);
            }
            else
            {
                MessageBox.Show("货道出库状态修改失败", "提示", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        /// <summary>
        /// 异常货物标识更新
        /// </summary>
        /// <param name="obj"></param>
        private void UpdateUnusualFlag(object obj)
        {
            string spaceCode = obj as string;
            // Same flow for the lane's abnormal-goods flag.
            bool result = inventoryInfoBusiness.UpdateUnusualFlag(appConfig.linerStoreCode, spaceCode);
            if (result)
            {
                Query();
                MessageBoxTimeoutA(IntPtr.Zero, "货道异常标识修改成功，3秒后关闭提示", "提示", 0, 0, 3000);
            }
            else
            {
                MessageBox.Show("货道异常标识修改失败", "提示", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        /// <summary>
        /// 更新货道状态
        /// </summary>
        /// <param name="obj"></param>
        private void UpdateSpaceStatus(object obj)
        {
            string spaceCode = obj as string;
            // Same flow for the lane's overall status.
            bool result = inventoryInfoBusiness.UpdateSpaceStatus(appConfig.linerStoreCode, spaceCode);
            if (result)
            {
                Query();
                MessageBoxTimeoutA(IntPtr.Zero, "货道状态修改成功，3秒后关闭提示", "提示", 0, 0, 3000);
            }
            else
            {
                MessageBox.Show("货道状态修改失败", "提示", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        /// <summary>
        /// 查看货道详情
        /// </summary>
        /// <param name="obj"></param>
        private void SpaceDetail(object obj)
        {
            string spaceCode = obj as string;
            // Details and the lane record are both read for the liner store; a missing lane
            // returns before the grid is touched, so the grid keeps the previous lane's rows.
            List<BaseSpaceDetail> spaceDetails = inventoryInfoBusiness.GetBaseSpaceDetails(appConfig.linerStoreCode, spaceCode);
            BaseSpaceInfo space = inStoreBusiness.getSpaceBySpaceCode(appConfig.linerStoreCode, spaceCode);
            if (space == null) return;
            //货道库存按入库时间倒序排列，货道可能存在异常数据，对双讯库存进行限制
            spaceDetails = spaceDetails.OrderByDescending(x => x.createTime).Take(Math.Min(space.spaceStock, spaceDetails.Count)).ToList();
            // Only the newest spaceStock rows survive: with spaceStock 3 and five details, the
            // three with the latest createTime are passed on; with spaceStock 8 and five details,
            // all five are.
            RefreshSpaceDetails(spaceDetails);
        }

        /// <summary>
        /// 刷新货道详情
        /// </summary>
        /// <param name="spaceDetails"></param>
        private void RefreshSpaceDetails(List<BaseSpaceDetail> spaceDetails)
        {
            // A new collection is created and announced before rows are added, so each Add below
            // reaches the bound grid through the collection's own change events.
            SpaceDetailDataGrid = new ObservableCollection<BaseSpaceDetail>();
            if (spaceDetails != null)
            {
                spaceDetails.ForEach((arg) =>
                {
                    // materialName is overwritten in place with the text after its first comma, so
                    // a name without a comma becomes empty and that row is dropped below.
                    arg.materialName = GetStringAfterFirstComma(arg.materialName);
                    // A row also needs a non-empty materialCode to be shown.
                    if (!string.IsNullOrEmpty(arg.materialName) && !string.IsNullOrEmpty(arg.materialCode))
                    {
                        SpaceDetailDataGrid.Add(arg);
                    }
                });
            }
        }

        /// <summary>
        /// 单个出库
        /// </summary>
        /// <param name="obj"></param>
        private void OutOnlyOne(object obj)
        {
            string spaceCode = obj as string;
            // Asks OutStoreBusiness to create one outbound task for this lane; on success the
            // lanes reload and an auto-closing box confirms, otherwise a modal error box appears.
            bool result = outStoreBusiness.OutOnlyOneBySpaceCode(appConfig.linerStoreCode, spaceCode);
            if (result)
            {
                Query();
                MessageBoxTimeoutA(IntPtr.Zero, "出库任务创建成功，3秒后关闭提示", "提示", 0, 0, 3000);
            }
            else
            {
                MessageBox.Show("出库任务创建失败", "提示", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
        }
        #endregion
    }
}
