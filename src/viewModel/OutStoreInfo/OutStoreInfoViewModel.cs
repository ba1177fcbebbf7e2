/*
 * Backs the outbound task page: it lists stored outbound tasks from OutStoreBusiness, narrowed by
 * one of three search boxes, shows the last scanned material and lane per store, and keeps a
 * rolling log. OutStoreBusiness events push new tasks, scan results and log lines in, and the
 * constructor subscribes before the first Query. Loading, bulk deletion and log formatting run on
 * pool threads and hand results to the UI thread through the dispatcher. Query replaces taskItems
 * and RefreshOutStoreTask appends to it, and both bind OutstoreTask to it sorted by createTime.
 */
using Talberio.Scada.Business;
using Talberio.Scada.Model.domain;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HighWayIot.Config;
using HighWayIot.Log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Talberio.Scada.UI.viewModel.OutStoreInfo
{
    public class OutStoreInfoViewModel : ViewModelBase
    {
        #region Private Property
        /// <summary>
        /// Holds a reversed snapshot list of the log lines rather than listItems itself, so the
        /// bound list box never enumerates the collection that the log writer is changing.
        /// </summary>
        private IEnumerable logInfoListBox;
        private IEnumerable outstoreTask;
        private LogHelper logHelper = LogHelper.Instance;
        /// <summary>
        /// Formatted log lines, oldest first, capped at maxLogEntries; PrintMessageToListBox1 locks
        /// on it for each add, trim and copy.
        /// </summary>
        private ObservableCollection<object> listItems = new ObservableCollection<object>();
        /// <summary>
        /// The task rows behind OutstoreTask: Query replaces this collection and
        /// RefreshOutStoreTask appends to whichever one is current.
        /// </summary>
        private ObservableCollection<RealTaskInfo> taskItems = new ObservableCollection<RealTaskInfo>();
        private OutStoreBusiness outStoreBusiness = OutStoreBusiness.Instance;
        private AppConfig appConfig = AppConfig.Instance;

        /// <summary>
        /// Two sets of scan fields, one per store; RefreshScanInfo chooses the set by comparing the
        /// store code with the values in appConfig.
        /// </summary>
        private string shellMaterialCode = string.Empty;

        private string shellMaterialName = string.Empty;

        private string shellSpaceName = string.Empty;

        private string linerMaterialCode = string.Empty;

        private string linerMaterialName = string.Empty;

        private string linerSpaceName = string.Empty;
        #endregion

        #region Public Property
        /// <summary>
        /// Search terms read by Query on a pool thread; only the first non-empty one, in the order
        /// task code, material code, plan code, filters the list.
        /// </summary>
        private string taskCodeSearch = string.Empty;
        private string materialCodeSearch = string.Empty;
        private string planCodeSearch = string.Empty;
        public string ShellMaterialCode
        {
            get
            {
                return shellMaterialCode;
            }
            set
            {
                shellMaterialCode = value;
                RaisePropertyChanged();
            }
        }
        public string ShellMaterialName
        {
            get
            {
                return shellMaterialName;
            }
            set
            {
                shellMaterialName = value;
                RaisePropertyChanged();
            }
        }
        public string ShellSpaceName
        {
            get
            {
                return shellSpaceName;
            }
            set
            {
                shellSpaceName = value;
                RaisePropertyChanged();
            }
        }
        public string LinerMaterialCode
        {
            get
            {
                return linerMaterialCode;
            }
            set
            {
                linerMaterialCode = value;
                RaisePropertyChanged();
            }
        }
        public string LinerMaterialName
        {
            get
            {
                return linerMaterialName;
            }
            set
            {
                linerMaterialName = value;
                RaisePropertyChanged();
            }
        }
        public string LinerSpaceName
        {
            get
            {
                return linerSpaceName;
            }
            set
            {
                linerSpaceName = value;
                RaisePropertyChanged();
            }
        }
        public IEnumerable LogInfoListBox
        {
            get
            {
                return this.logInfoListBox;
            }

            set
            {
                this.logInfoListBox = value;
                base.RaisePropertyChanged(() => this.LogInfoListBox);
            }
        }

        /// <summary>
        /// Holds a deferred OrderBy over taskItems, so the sort runs when the binding enumerates
        /// it; a new query object is assigned each time so the change is raised.
        /// </summary>
        public IEnumerable OutstoreTask
        {
            get
            {
                return this.outstoreTask;
            }

            set
            {
                this.outstoreTask = value;
                base.RaisePropertyChanged(() => this.OutstoreTask);
            }
        }

        public string TaskCodeSearch
        {
            get => taskCodeSearch;
            set
            {
                taskCodeSearch = value;
                RaisePropertyChanged();
            }
        }

        public string MaterialCodeSearch
        {
            get => materialCodeSearch;
            set
            {
                materialCodeSearch = value;
                RaisePropertyChanged();
            }
        }

        public string PlanCodeSearch
        {
            get => planCodeSearch;
            set
            {
                planCodeSearch = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region Commands
        public RelayCommand DeleteAllCommand { get; set; }
        public RelayCommand QueryCommand { get; set; }
        public RelayCommand ResetCommand { get; set; }
        public RelayCommand<object> DeleteTaskInfoCommand { get; set; }

        #endregion

        #region CommandFunc

        private ObservableCollection<string> logMessages = new ObservableCollection<string>();

        /// <summary>
        /// With 120 lines kept, adding the 121st removes the oldest one.
        /// </summary>
        private readonly int maxLogEntries = 120; // 最大日志条目数

        #region 界面日志数据绑定
        /// <summary>
        /// Handler for RefreshLogMessageEvent: it formats and stores the line on a pool thread and
        /// hands a copy to the UI thread, so a caller on any thread can log; failures are only
        /// reported through logHelper.
        /// </summary>
        private async void PrintMessageToListBox1(string message)
        {
            await Task.Run(() =>
            {
                try
                {
                    // The time carries milliseconds, so 14:05:09.250 is shown as "14:05:09.250".
                    string logMessage = string.Format("{0} ==> {1}", DateTime.Now.ToString("HH:mm:ss.fff"), message);
                    // 确保线程安全地修改共享资源
                    lock (listItems)
                    {
                        listItems.Add(logMessage);

                        // 限制日志数量
                        while (listItems.Count > maxLogEntries)
                        {
                            // Removes from the front, where the oldest line sits, until the count
                            // is back to maxLogEntries.
                            listItems.RemoveAt(0);
                        }

                        // 返回排序后的结果
                        List<object> orderedList = null;
                        // Lines are added in time order, so reversing them puts the newest first,
                        // across midnight too.
                        orderedList = listItems.Reverse().ToList();

                        // 更新UI绑定
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            LogInfoListBox = orderedList;
                        });
                    }
                }
                catch (Exception ex)
                {
                    logHelper.Error("日志数据绑定异常", ex);
                }
            });
        }

        #endregion
        /// <summary>
        /// 界面日志数据绑定
        /// </summary>
        /// <param name="message"></param>
        private void PrintMessageToListBox(string message)
        {
            try
            {
                listItems.Add(DateTime.Now.ToString("HH:mm:ss.ss") + "==>" + message);
                while (listItems.Count > maxLogEntries)
                {
                    listItems.RemoveAt(0);
                }
                LogInfoListBox = listItems.OrderByDescending(x => x);
            }
            catch (Exception ex)
            {
                logHelper.Error("日志数据绑定异常", ex);
            }
        }

        /// <summary>
        /// 界面出库任务列表绑定
        /// </summary>
        /// <param name="taskInfo"></param>
        private void RefreshOutStoreTask(RealTaskInfo taskInfo)
        {
            // Work is marshalled to the UI thread with Dispatcher.Invoke before taskItems changes,
            // so the event may be raised from any thread; the new task is appended and the list
            // re-sorted with the oldest createTime first.
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                 {
                     // materialType is overwritten with the name GetMaterialName returns, so from
                     // here on the field holds a display name rather than its original value;
                     // Query does the same for each row it loads.
                     taskInfo.materialType = outStoreBusiness.GetMaterialName(taskInfo.materialType);
                     taskItems.Add(taskInfo);
                     OutstoreTask = taskItems.OrderBy(x => x.createTime);
                 });
            }
            catch (Exception ex)
            {
                logHelper.Error("入库任务列表刷新异常", ex);
            }
        }

        /// <summary>
        /// 壳、内胆工位刷新
        /// </summary>
        /// <param name="materialCode"></param>
        /// <param name="materialName"></param>
        /// <param name="spaceName"></param>
        /// <param name="storeCode"></param>
        private void RefreshScanInfo(string materialCode, string materialName, string spaceName, string storeCode)
        {
            // A store code matching neither configured store changes no fields, but the task list
            // still reloads.
            if (storeCode == appConfig.shellStoreCode)
            {
                ShellMaterialCode = materialCode;
                ShellMaterialName = materialName;
                ShellSpaceName = spaceName;
            }
            else if (storeCode == appConfig.linerStoreCode)
            {
                LinerMaterialCode = materialCode;
                LinerMaterialName = materialName;
                LinerSpaceName = spaceName;
            }
            Query();
        }
        /// <summary>
        /// 数据库已存储任务清空
        /// </summary>
        private async void DeleteAll()
        {
            // Deletes each stored outbound task on a pool thread, passing true as the second
            // argument only when taskStatus is 2; an exception ends the loop, leaving the
            // remaining tasks in place, and is logged, after which Query reloads the list either
            // way.
            await Task.Run(() =>
            {
                try
                {
                    List<RealTaskInfo> taskList = outStoreBusiness.GetOutStoreTask();
                    if (taskList != null)
                    {
                        foreach (RealTaskInfo task in taskList)
                        {
                            outStoreBusiness.DeleteTaskInfoByTaskCode(task.taskCode, task.taskStatus == 2);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logHelper.Error("OutStoreViewModel初始化异常", ex);
                }
                Query();
            });
        }

        private async void Query()
        {
            await Task.Run(() =>
            {
                try
                {
                    // A null task list leaves the displayed tasks unchanged.
                    List<RealTaskInfo> taskList = outStoreBusiness.GetOutStoreTask();
                    if (taskList != null)
                    {
                        // Only one filter applies: with TaskCodeSearch "T1" and MaterialCodeSearch
                        // "M" both filled in, tasks are matched on task code alone. Contains is
                        // case-sensitive, so "t1" would not match "T1".
                        if (!string.IsNullOrEmpty(taskCodeSearch))
                        {
                            taskList = taskList.Where(x => x.taskCode.Contains(taskCodeSearch)).ToList();
                        }
                        else if (!string.IsNullOrEmpty(materialCodeSearch))
                        {
                            taskList = taskList.Where(x => x.materialCode.Contains(materialCodeSearch)).ToList();
                        }
                        else if (!string.IsNullOrEmpty(planCodeSearch))
                        {
                            taskList = taskList.Where(x => x.planCode.Contains(planCodeSearch)).ToList();
                        }
                        // The rows are rebuilt on the UI thread because taskItems is bound through
                        // OutstoreTask; a fresh instance is assigned, so later RefreshOutStoreTask
                        // calls append to this new list.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            taskItems = new ObservableCollection<RealTaskInfo>();
                            foreach (RealTaskInfo taskInfo in taskList)
                            {
                                taskInfo.materialType = outStoreBusiness.GetMaterialName(taskInfo.materialType);
                                taskItems.Add(taskInfo);
                            }
                            OutstoreTask = taskItems.OrderBy(x => x.createTime);
                        });
                    }
                }
                catch (Exception e)
                {
                    logHelper.Error("OutStoreViewModel初始化异常", e);
                }
            });
        }

        /// <summary>
        /// Clears all three search boxes, so the following Query applies no filter and lists every
        /// stored task.
        /// </summary>
        private void Reset()
        {
            TaskCodeSearch = string.Empty;
            MaterialCodeSearch = string.Empty;
            PlanCodeSearch = string.Empty;
            Query();
        }

        /// <summary>
        /// The operator's answer only sets the second argument of DeleteTaskInfoByTaskCode, true
        /// for Yes and false for No; the task is deleted either way, and the list reloads only when
        /// deletion succeeds.
        /// </summary>
        private void DeleteTaskInfo(object obj)
        {
            string taskCode = obj as string;
            // A Yes/No box offers no Cancel, so the operator cannot back out of the deletion here.
            MessageBoxResult result = MessageBox.Show("货物是否已出库?", "出库确认", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                if (outStoreBusiness.DeleteTaskInfoByTaskCode(taskCode, true))
                {
                    MessageBox.Show("任务删除成功", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    Query();
                }
                else
                {
                    MessageBox.Show("任务删除失败", "提示", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
            }
            else
            {
                if (outStoreBusiness.DeleteTaskInfoByTaskCode(taskCode, false))
                {
                    MessageBox.Show("任务删除成功", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    Query();
                }
                else
                {
                    MessageBox.Show("任务删除失败", "提示", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
            }
        }

        #endregion

        public OutStoreInfoViewModel()
        {

            // Subscriptions are made before the first Query, so pushed tasks, scan results and log
            // lines are received from construction onward; log lines go to PrintMessageToListBox1.
            outStoreBusiness.RefreshOutStoreTaskEvent += RefreshOutStoreTask;
            outStoreBusiness.RefreshScanMateriaCodeEvent += RefreshScanInfo;
            outStoreBusiness.RefreshLogMessageEvent += PrintMessageToListBox1;

            // Each command calls a private method without awaiting it; DeleteAll and Query return
            // at once and update the view later through the dispatcher.
            DeleteAllCommand = new RelayCommand(() => DeleteAll(), false);
            QueryCommand = new RelayCommand(() => Query(), false);
            ResetCommand = new RelayCommand(() => Reset(), false);
            DeleteTaskInfoCommand = new RelayCommand<object>((obj) => DeleteTaskInfo(obj), false);
            Query();
        }
    }
}
