using Talberio.Scada.Model.domain;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HighWayIot.Log4net;
using HighWayIot.Repository.service;
using System;
using System.Collections.ObjectModel;

namespace Talberio.Scada.UI.viewModel
{
    /// <summary>
    /// View model for a user-record list with a search box. Query loads the users matching Search
    /// (all users when it is empty) into the grid list.
    /// </summary>
    public class RecordViewModel : ViewModelBase
    {



        /// <summary>
        /// 通用查询框ID
        /// </summary>
        private string search = string.Empty;

        public string Search
        {
            get { return search; }
            set { search = value; RaisePropertyChanged("Search"); }
        }

        /// <summary>
        /// 列表
        /// </summary>
        private ObservableCollection<SysUserInfo> gridModelList;

        public ObservableCollection<SysUserInfo> GridModelList
        {
            get { return gridModelList; }
            set { gridModelList = value; RaisePropertyChanged("GridModelList"); }
        }
        /// <summary>
        /// Log插入
        /// </summary>
        private LogHelper logHelper = LogHelper.Instance;

        public RecordViewModel()
        {
            QueryCommand = new RelayCommand(Query, false);
            ResetCommand = new RelayCommand(Reset, false);
        }
        /// <summary>
        /// 查询功能
        /// </summary>
        public RelayCommand QueryCommand { get; set; }

        /// <summary>
        /// 重置
        /// </summary>
        public RelayCommand ResetCommand { get; set; }

        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                GridModelList = new ObservableCollection<SysUserInfo>(RegisterServices.Instance.GetService<ISysUserInfoService>().GetUserInfos(search));
            }
            catch (Exception ex)
            {
                logHelper.Error("用户查询异常", ex);
            }
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            // Reset clears the filter first and then re-runs Query, so the list reloads without a
            // filter.
            Search = string.Empty;
            Query();
        }



    }
}
