/*
 * Shows the lanes of the shell storage rack and lets an operator act on a single lane. Lane data
 * for the configured shell store is fetched off the UI thread and loaded into one reused
 * collection that the view binds through Shapes. Events raised by the out-store, in-store and
 * task-handling singletons, and by the type-selection dialog, re-run that query, so changes made
 * elsewhere redraw the rack. Each lane command takes the lane code from the view and calls a
 * business update. On success it re-queries and shows a box that closes after three seconds; on
 * failure it shows a modal error.
 */
using Talberio.Scada.Business;
using Talberio.Scada.Model.domain;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HighWayIot.Config;
using HighWayIot.Log4net;
using HighWayIot.Repository.database;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

namespace Talberio.Scada.UI.viewModel.InventoryInfo
{
    /// <summary>
    /// 壳体料架显示
    /// </summary>
    public class ShellInventoryViewModel : ViewModelBase
    {

        /// <summary>
        /// One instance is reused for every query and handed to Shapes, so the view stays bound to
        /// the same collection while it is cleared and refilled.
        /// </summary>
        private ObservableCollection<BaseSpaceInfo> spaceItems = new ObservableCollection<BaseSpaceInfo>();


        private InventoryInfoBusiness inventoryInfoBusiness = InventoryInfoBusiness.Instance;


        private OutStoreBusiness outStoreBusiness = OutStoreBusiness.Instance;

        private InStoreBusiness inStoreBusiness = InStoreBusiness.Instance;

        private AppConfig appConfig = AppConfig.Instance;

        private InStoreTaskHandle taskHandle = InStoreTaskHandle.Instance;
        /// <summary>
        /// 日志记录
        /// </summary>
        LogHelper logHelper = LogHelper.Instance;

        public ShellInventoryViewModel()
        {
            SubmitCommand = new RelayCommand<string>((obj) => SubmitCommandExecute(obj));

            this.UpdateInStoreFlagCommand = new RelayCommand<object>(obj => UpdateInStoreFlag(obj));
            this.UpdateOutStoreFlagCommand = new RelayCommand<object>(obj => UpdateOutStoreFlag(obj));
            this.UpdateUnusualFlagCommand = new RelayCommand<object>(obj => UpdateUnusualFlag(obj));
            this.UpdateSpaceStatusCommand = new RelayCommand<object>(obj => UpdateSpaceStatus(obj));
            this.SpaceDetailCommand = new RelayCommand<object>(obj => SpaceDetail(obj));
            this.OutOnlyOneCommand = new RelayCommand<object>(obj => OutOnlyOne(obj));
            // Each refresh source calls Query, so the rack reloads whenever stock or tasks change
            // outside this page.
            outStoreBusiness.RefreshStoreStockEvent += this.Query;
            SelectTypeViewModel.RefreshShellPageEvent += this.Query;
            inStoreBusiness.RefreshInStoreTaskEvent += this.RefreshSpaceInfo;
            taskHandle.RefreshShellStockEvent += this.Query;
            // Query is started without awaiting, so the constructor returns before the first lane
            // list arrives.
            Query();
        }

        /// <summary>
        /// 提交命令
        /// </summary>
        public RelayCommand<string> SubmitCommand { get; set; }
        private  void SubmitCommandExecute(string spaceCode)
        {
            // ShowDialog is modal, so this command blocks until the selection dialog closes.
            Page.InventoryInfo.SelectType selectType = new Page.InventoryInfo.SelectType(1, spaceCode);
            selectType.ShowDialog();

        }

        public ObservableCollection<BaseSpaceInfo> _shapes;

        public ObservableCollection<BaseSpaceInfo> Shapes
        {
            get => _shapes;
            set
            {
                _shapes = value;
                RaisePropertyChanged("Shapes");
            }
        }



        private ObservableCollection<BaseSpaceDetail> spaceDetailDataGrid;
        /// <summary>
        /// 列表数据
        /// </summary>
        public ObservableCollection<BaseSpaceDetail> SpaceDetailDataGrid
        {
            get => spaceDetailDataGrid;
            set
            {
                spaceDetailDataGrid = value;
                RaisePropertyChanged(() => (SpaceDetailDataGrid));
            }
        }



        //刷新入库标识
        public RelayCommand<object> UpdateInStoreFlagCommand { get; set; }
        //刷新出库标识
        public RelayCommand<object> UpdateOutStoreFlagCommand { get; set; }
        //刷新异常标识
        public RelayCommand<object> UpdateUnusualFlagCommand { get; set; }
        //重置货道状态
        public RelayCommand<object> UpdateSpaceStatusCommand { get; set; }
        //货道详情
        public RelayCommand<object> SpaceDetailCommand { get; set; }
        //单个货道出库
        public RelayCommand<object> OutOnlyOneCommand { get; set; }




        /// <summary>
        /// Loads the lane list for the shell store on a worker thread. A null result leaves the
        /// current display untouched. Because the task is awaited, an exception thrown by the fetch
        /// is caught here and logged rather than rethrown.
        /// </summary>
        private async Task Query()
        {
            try
            {

                await Task.Run(() =>
                {
                    List<BaseSpaceInfo> info =inventoryInfoBusiness.GetSpaceInfos(appConfig.shellStoreCode);
                    if (info != null)
                    {
                        // ObservableCollection changes notify bound controls, so the collection
                        // has to be filled on the UI thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (spaceItems.Count > 0)
                            {
                                spaceItems.Clear();
                            }
                            foreach (BaseSpaceInfo m in info)
                            {
                                spaceItems.Add(m);
                            }
                            // Shapes already refers to spaceItems after the first load, but the
                            // setter still raises the change notice for the view.
                            Shapes = spaceItems;
                        });
                    }
                });
            }
            catch (Exception e) {
                logHelper.Info("查询货道信息异常:" + e.Message.ToString()); 
            }
        }


        /// <summary>
        /// Returns the text between the first and second comma, e.g. "A,B,C" gives "B" and "a,,b"
        /// gives "". It returns null for null input or when fewer than two commas exist.
        /// </summary>
        private static string GetSubstringBetweenCommas(string input)
        {
            if (input == null) return null;

            int firstCommaIndex = input.IndexOf(',');
            if (firstCommaIndex != -1)
            {
                int secondCommaIndex = input.IndexOf(',', firstCommaIndex + 1);
                if (secondCommaIndex != -1)
                {
                    return input.Substring(firstCommaIndex + 1, secondCommaIndex - firstCommaIndex - 1);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Its parameters match the in-store refresh event and are ignored; it only re-runs Query.
        /// </summary>
        private void RefreshSpaceInfo(object obj = null, bool isFinish = true)
        {
            Query();
        }

        private void UpdateInStoreFlag(object obj)
        {
            // The command parameter is expected to be the lane code; anything that is not a string
            // becomes null and is still passed on.
            string code = obj as string;


            bool result = inventoryInfoBusiness.UpdateInStoreFlag(appConfig.shellStoreCode,code);
            if (result)
            {
                Query();

                // No owner window, type 0 gives a single OK button, and the box closes by itself
                // after 3000 ms.
                MessageBoxTimeoutA(IntPtr.Zero, "货道入库状态修改成功，3秒后关闭提示", "提示", 0, 0, 3000);

            }
            else
            {
                // DefaultDesktopOnly shows the error on the active desktop, and the user must
                // dismiss it.
                MessageBox.Show("货道入库状态修改失败", "提示", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
        }
        /// <summary>
        /// Same flow as the in-store flag, applied to the out-store flag.
        /// </summary>
        private void UpdateOutStoreFlag(object obj)
        {

            string code = obj as string;


            bool result = inventoryInfoBusiness.UpdateOutStoreFlag(appConfig.shellStoreCode, code);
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
        /// Same flow, applied to the lane's abnormal flag.
        /// </summary>
        private void UpdateUnusualFlag(object obj)
        {

            string code = obj as string;


            bool result = inventoryInfoBusiness.UpdateUnusualFlag(appConfig.shellStoreCode, code);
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
        /// Same flow, resetting the lane's status.
        /// </summary>
        private void UpdateSpaceStatus(object obj)
        {

            string code = obj as string;


            bool result = inventoryInfoBusiness.UpdateSpaceStatus(appConfig.shellStoreCode, code);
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
        /// 重写api
        /// </summary> 
        [DllImport("user32.dll", EntryPoint = "MessageBoxTimeoutA")]
        public static extern int MessageBoxTimeoutA(IntPtr hWnd, string msg, string Caps, int type, int Id, int time);


        /// <summary>
        /// Shows the newest items of a lane, as many as its current stock count. For example, with
        /// 5 detail rows and spaceStock 3, the 3 latest by createTime are kept. A lane with no rows
        /// shows an empty grid; the grid is left as it is when the lane is not found.
        /// </summary>
        private void SpaceDetail(object obj)
        {
            string code = obj as string;
            List<BaseSpaceDetail> spaceDetails =inventoryInfoBusiness.GetBaseSpaceDetails(appConfig.shellStoreCode, code);

            // Both the detail rows and the lane record must be found; otherwise the grid keeps its
            // previous contents.
            if (spaceDetails == null) return;
            BaseSpaceInfo baseSpace = inStoreBusiness.getSpaceBySpaceCode(appConfig.shellStoreCode, code);
            if (baseSpace == null) return;
            // Take already stops at the list length. A zero or negative spaceStock yields an empty
            // grid.
            spaceDetails = spaceDetails.OrderByDescending(x => x.createTime).Take(Math.Min(baseSpace.spaceStock, spaceDetails.Count)).ToList();
            RefreshSpaceDetails(spaceDetails);
        }

        //刷新运行列表
        private void RefreshSpaceDetails(List<BaseSpaceDetail> spaceDetails)
        {
            // A new collection replaces the grid's data, so rows from the previous lane are
            // discarded.
            SpaceDetailDataGrid = new ObservableCollection<BaseSpaceDetail>();
            if (spaceDetails != null)
            {
                spaceDetails.ForEach(arg =>
                {
                    // This overwrites materialName on the detail objects themselves, e.g. "X,Name"
                    // becomes "Name". A name without a comma becomes "", so that row is left out.
                    arg.materialName = GetStringAfterFirstComma(arg.materialName);
                    if (!string.IsNullOrEmpty(arg.materialName) && !string.IsNullOrEmpty(arg.materialCode))
                    {
                        SpaceDetailDataGrid.Add(arg);
                    }

                });
            }

        }

        /// <summary>
        /// Returns everything after the first comma, e.g. "A,B,C" gives "B,C". It returns "" for
        /// null input or when there is no comma.
        /// </summary>
        public static string GetStringAfterFirstComma(string input)
        {
            if (input == null) return ""; 
            int commaIndex = input.IndexOf(','); 
            if (commaIndex == -1) return ""; 
            string result = input.Substring(commaIndex + 1);
            return result; 
        }

        private void OutOnlyOne(object obj)
        {
            string code = obj as string;


            // Asks the out-store business to create an outbound task for this one lane of the
            // shell store. The result only decides which message is shown and whether the rack
            // reloads.
            bool result = outStoreBusiness.OutOnlyOneBySpaceCode(appConfig.shellStoreCode,code);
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



    }


}
