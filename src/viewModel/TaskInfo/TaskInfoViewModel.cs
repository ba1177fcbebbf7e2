/*
 * Loads tasks from TaskInfoBusiness for one direction at a time and splits them into two grids:
 * tasks with taskStatus 3 go to the record grid, and all others go to the active task grid. The
 * in-store view is loaded on construction, and TaskCommand switches between the in-store query
 * (type 1) and the out-store query (type 2).
 */
using Talberio.Scada.Business;
using Talberio.Scada.Model.domain;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;

namespace Talberio.Scada.UI.viewModel.TaskInfo
{
    public class TaskInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// 任务信息列表
        /// </summary>
        private ObservableCollection<RealTaskInfo> taskInfoDataGrid;
        /// <summary>
        /// 任务记录列表
        /// </summary>
        private ObservableCollection<RealTaskInfo> recordInfoDataGrid;
        /// <summary>
        /// Singleton business object; its GetTaskInfos call is the only data source for both grids.
        /// </summary>
        private readonly TaskInfoBusiness taskInfoBusiness = TaskInfoBusiness.Instance;
        public ObservableCollection<RealTaskInfo> TaskInfoDataGrid
        {
            get { return taskInfoDataGrid; }
            set
            {
                taskInfoDataGrid = value;
                RaisePropertyChanged(() => TaskInfoDataGrid);
            }
        }
        public ObservableCollection<RealTaskInfo> RecordInfoDataGrid
        {
            get { return recordInfoDataGrid; }
            set
            {
                recordInfoDataGrid = value;
                RaisePropertyChanged(() => RecordInfoDataGrid);
            }
        }
        public RelayCommand<object> TaskCommand { get; set; }
        public TaskInfoViewModel()
        {
            TaskCommand = new RelayCommand<object>(obj => Task(obj), false);
            // Fills the grids at construction, so the page opens with the in-store tasks listed.
            InStoreTask();
        }
        private void Task(object obj)
        {
            // An unknown id or a non-string parameter matches no case and leaves both grids as
            // they are.
            string id = obj as string;
            switch (id)
            {
                case "inStore":
                    InStoreTask();
                    break;
                case "outStore":
                    OutStoreTask();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 入库任务
        /// </summary>
        private void InStoreTask()
        {
            var taskInfos = taskInfoBusiness.GetTaskInfos(1);
            // New collections are assigned on each load, so switching directions replaces the rows
            // instead of appending to them, and each assignment raises the change notice.
            TaskInfoDataGrid = new ObservableCollection<RealTaskInfo>();
            RecordInfoDataGrid = new ObservableCollection<RealTaskInfo>();
            // A null result leaves both grids empty. For tasks with statuses 1, 3 and 2, the
            // record grid gets one row and the task grid gets two.
            if (taskInfos != null)
            {
                taskInfos.ForEach((arg) =>
                {
                    if (arg.taskStatus == 3)
                    {
                        RecordInfoDataGrid.Add(arg);
                    }
                    else
                    {
                        TaskInfoDataGrid.Add(arg);
                    }

                });
            }
        }
        /// <summary>
        /// 出库任务
        /// </summary>
        private void OutStoreTask()
        {
            // Same split as InStoreTask, with the query type set to 2.
            var taskInfos = taskInfoBusiness.GetTaskInfos(2);
            TaskInfoDataGrid = new ObservableCollection<RealTaskInfo>();
            RecordInfoDataGrid = new ObservableCollection<RealTaskInfo>();
            if (taskInfos != null)
            {
                taskInfos.ForEach((arg) =>
                {
                    if (arg.taskStatus == 3)
                    {
                        RecordInfoDataGrid.Add(arg);
                    }
                    else
                    {
                        TaskInfoDataGrid.Add(arg);
                    }
                });
            }
        }
    }
}
