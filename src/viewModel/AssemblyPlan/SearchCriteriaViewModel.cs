using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HighWayIot.Config;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Talberio.Scada.UI.viewModel.AssemblyPlan
{
    /// <summary>
    /// Edits the saved search filters, which are held as one '%'-separated setting.
    /// </summary>
    public class SearchCriteriaViewModel : ViewModelBase
    {

        /// <summary>
        /// 配置文件
        /// </summary>
        private AppConfig appConfig = AppConfig.Instance;

        private ObservableCollection<string> _configurations = new ObservableCollection<string>();

        /// <summary>
        /// 配置文件维护查询
        /// </summary>
        public ObservableCollection<string> Configurations
        {
            get { return _configurations; }
            set
            {
                _configurations = value;
                this.RaisePropertyChanged("Configurations"); // 通知属性值发生变化
            }
        }

        public RelayCommand SaveSearchCriteriaCommand { get; set; }
        public RelayCommand<object> CloseWindowCommand { get; set; }
        public SearchCriteriaViewModel()
        {
            SaveSearchCriteriaCommand = new RelayCommand(SaveSearchCriteria);
            CloseWindowCommand = new RelayCommand<object>(t => CloseWindow(t));
            init();
        }

        /// <summary>
        /// 保存当前配置查询条件
        /// </summary>
        private void SaveSearchCriteria()
        {
            List<string> list = Configurations.ToList();
            string searchItems = string.Empty;
            foreach (string item in list)
            {
                // Every non-empty item gets a trailing '%', so "a", "b" and "" give "a%b%". An item
                // containing '%' comes back as two entries.
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }
                searchItems = searchItems + item.ToString() + '%';
            }
            appConfig.searchItems = string.Empty;
            appConfig.searchItems = searchItems;
            // Reloads from the setting so the list shows exactly what was saved.
            init();
        }

        private void CloseWindow(object parameter)
        {
            Window window = parameter as Window;
            if (window != null)
            {
                window.Close();
            }
        }

        /// <summary>
        /// 加载查询条件配置
        /// </summary>
        private void init()
        {
            Configurations = new ObservableCollection<string>();

            string searchItems = appConfig.searchItems;
            // Empty segments are kept, so the trailing '%' written on save yields one final empty
            // entry here (left for a new filter), unlike the plan screen's loader.
            string[] searchs = searchItems.Split('%');
            foreach (string s in searchs)
            {
                Configurations.Add(s);
            }
        }
    }


}
