/*
 * Drives the production plan list: it loads filter options from the searchItems setting into
 * Configurations and fills PlanInfoDataGrid with the plans AssemblyPlanBusiness returns for the
 * product line code held in Search. Query, Reset and RadioButtonClicked all fetch again from the
 * business layer instead of filtering the rows already shown, and when they refill the grid they
 * swap in a new collection rather than clearing the old one. MouseClick opens a
 * QuantityIssuedWindow for SelectedDataItem, and SearchCriteriaSet opens the filter editor and
 * reloads the options afterwards when its dialog result is false.
 */
using Talberio.Scada.Business;
using Talberio.Scada.Model.domain;
using Talberio.Scada.UI.Page.AssemblyPlan;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HighWayIot.Config;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace Talberio.Scada.UI.viewModel.AssemblyPlan
{
    public class PlanInfoEditViewModel : ViewModelBase
    {

        /// <summary>
        /// 计划业务
        /// </summary>
        private AssemblyPlanBusiness assemblyPlanBusiness = AssemblyPlanBusiness.Instance;

        /// <summary>
        /// 配置文件
        /// </summary>
        private AppConfig appConfig = AppConfig.Instance;

        /// 查询的产品线编码
        private string _search = string.Empty;

        /// 生产计划编码
        private string _ProductPlanCode = string.Empty;

        /// 物料编码
        private string _MaterialCode = string.Empty;

        /// 发行数量
        private int _TransmitAmount = 0;

        /// <summary>
        /// Public backing field: code that writes it directly bypasses the change notification
        /// raised by MaterialTypeCombox.
        /// </summary>
        public string _materialTypeCombox;

        // 创建绑定对象，用于绑定选择器的ComboBox;
        public string MaterialTypeCombox
        {
            get { return _materialTypeCombox; }
            set
            {
                // The equality check skips the notification when the same value is assigned again;
                // the other setters in this class raise it on every assignment.
                if (_materialTypeCombox != value)
                {
                    _materialTypeCombox = value;
                    RaisePropertyChanged(() => MaterialTypeCombox);

                }
            }
        }

        /// <summary>
        /// 查询的产品线编码；
        /// </summary>
        public string Search
        {
            get { return _search; }
            set
            {
                // Assigning Search does not query; the new code is used by the next Query or radio
                // button click, and Reset clears it before querying.
                _search = value;
                this.RaisePropertyChanged("Search"); // 通知属性值发生变化
            }
        }

        /// <summary>
        /// 产品任务编号
        /// </summary>
        public string ProductPlanCode
        {
            get { return _ProductPlanCode; }
            set
            {
                _ProductPlanCode = value;
                this.RaisePropertyChanged("ProductPlanCode"); // 通知属性值发生变化
            }
        }


        /// <summary>
        /// 物料编码
        /// </summary>
        public string MaterialCode
        {
            get { return _MaterialCode; }
            set
            {
                _MaterialCode = value;
                this.RaisePropertyChanged("MaterialCode"); // 通知属性值发生变化
            }
        }


        /// <summary>
        /// 发行数量
        /// </summary>
        public int TransmitAmount
        {
            get { return _TransmitAmount; }
            set
            {
                _TransmitAmount = value;
                this.RaisePropertyChanged("TransmitAmount"); // 通知属性值发生变化
            }
        }

        private ProductPlanInfo selectedDataItem;
        /// <summary>
        /// 生产计划信息
        /// </summary>
        public ProductPlanInfo SelectedDataItem
        {
            get { return selectedDataItem; }
            set
            {
                selectedDataItem = value;
                this.RaisePropertyChanged("SelectedDataItem");
            }
        }


        private ObservableCollection<ProductPlanInfo> planInfoDataGrid;
        /// <summary>
        /// 生产计划数据
        /// </summary>
        public ObservableCollection<ProductPlanInfo> PlanInfoDataGrid
        {
            get { return planInfoDataGrid; }
            set
            {
                planInfoDataGrid = value;
                this.RaisePropertyChanged(() => PlanInfoDataGrid);
            }
        }
        public ObservableCollection<string> RadioOptions { get; set; }

        private ICommand _radioButtonCommand;
        public ICommand RadioButtonCommand
        {
            get
            {
                // Built on first read and cached, so every binding shares one command; its string
                // parameter is the text RadioButtonClicked looks for in each material name.
                if (_radioButtonCommand == null)
                {
                    _radioButtonCommand = new RelayCommand<string>((selectedOption) =>
                    {
                        RadioButtonClicked(selectedOption);
                    });
                }
                return _radioButtonCommand;
            }
        }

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

        public RelayCommand PlanInfoTransmitCommand { get; set; }
        public RelayCommand<object> MouseClickCommand { get; set; }
        public RelayCommand<object> CloseWindowCommand { get; set; }
        public RelayCommand QueryCommand { get; set; }
        public RelayCommand ResetCommand { get; set; }
        public RelayCommand SearchCriteriaSetCommand { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public PlanInfoEditViewModel()
        {
            PlanInfoTransmitCommand = new RelayCommand(PlanInfoTransmit);
            MouseClickCommand = new RelayCommand<object>(MouseClick);
            CloseWindowCommand = new RelayCommand<object>(t => CloseWindow(t));
            QueryCommand = new RelayCommand(Query);
            ResetCommand = new RelayCommand(Reset);
            SearchCriteriaSetCommand = new RelayCommand(SearchCriteriaSet);
            init();
            // Construction ends with a query using the initial empty product line code, so the
            // grid is filled before the view first shows.
            Query();

        }


        /// <summary>
        /// 加载查询条件配置
        /// </summary>
        private void init()
        {
            // A fresh collection is assigned instead of clearing the old one, so the
            // Configurations setter raises its notification and bound lists pick up the new
            // instance.
            Configurations = new ObservableCollection<string>();
            string searchItems = appConfig.searchItems;
            // Only the whole setting is trimmed: empty or whitespace-only segments are skipped,
            // but kept segments are added with their own spaces. For example, ' a% b%%' trims to
            // 'a% b%%', splits into 'a', ' b', '' and '', and adds 'a' and ' b'.
            string[] searchs = searchItems.Trim().Split('%');
            foreach (string s in searchs)
            {
                if (string.IsNullOrEmpty(s.Trim()))
                {
                    continue;
                }
                Configurations.Add(s);
            }


        }
        /// <summary>
        /// 按物料名称筛选生产计划
        /// </summary>
        public void RadioButtonClicked(string selectedOption)
        {
            // Fetches again for the current Search code instead of filtering the visible rows, so
            // one option's filter never stacks on another's; if the fetch returns null the grid
            // keeps its old rows.
            List<ProductPlanInfo> PlanInfoData = assemblyPlanBusiness.GetProductPlanInfosByProductLineCode(_search);

            if(PlanInfoData!= null)
            {
                PlanInfoDataGrid = new ObservableCollection<ProductPlanInfo>();
                if (PlanInfoData.Count > 0)
                {
                    PlanInfoData.ForEach(arg =>
                    {
                        // Contains here is ordinal and case-sensitive: option 'AB' keeps 'XAB-1'
                        // but drops 'xab-1'. An empty option keeps every plan, and a null option
                        // or a null materialName throws.
                        if (arg.materialName.Contains(selectedOption))
                        {
                            PlanInfoDataGrid.Add(arg);
                        }
                    });
                }
            }
            
        }

        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            // Reloading the options first means filters saved to searchItems show up on every
            // query, not only after the editor dialog returns false.
            init();
            List<ProductPlanInfo> PlanInfoData = assemblyPlanBusiness.GetProductPlanInfosByProductLineCode(_search);
            // The grid is emptied even when the fetch returns null, whereas RadioButtonClicked
            // leaves the previous rows in that case.
            PlanInfoDataGrid = new ObservableCollection<ProductPlanInfo>();
            if(PlanInfoData != null)
            {
                PlanInfoData.ForEach(new Action<ProductPlanInfo>(arg => { PlanInfoDataGrid.Add(arg); }));
            }
            
            
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            init();
            // Search is cleared before Query so the reload uses an empty product line code;
            // MaterialTypeCombox is only a bound selection here and never takes part in a query.
            Search = string.Empty;
            MaterialTypeCombox = string.Empty;
            Query();
        }

        /// <summary>
        /// 配置设置
        /// </summary>
        public void SearchCriteriaSet()
        {
            // 创建新的窗体实例
            SearchCriteriaWindow searchCriteriaWindow = new SearchCriteriaWindow();

            // 显示新窗体
            var dialogResult = searchCriteriaWindow.ShowDialog();

            // 检查用户是否点击了取消
            if (dialogResult == false)
            {
                // ShowDialog returns false for a window closed through Close without a
                // DialogResult, so that path reloads the options; a true or null result leaves
                // them until the next Query or Reset.
                init();
            }
        }

        /// <summary>
        /// 生产计划维护方法
        /// </summary>
        private void PlanInfoTransmit()
        {
            // Uses the code and amount last written through ProductPlanCode and TransmitAmount;
            // only a successful result is reported to the user.
            bool isSuccess = assemblyPlanBusiness.PlanTransmitByProductPlan(_ProductPlanCode, _TransmitAmount);
            if (isSuccess)
            {
                MessageBox.Show("执行计划维护成功", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
        }


        public void MouseClick(object obj)
        {
            // The command parameter is ignored and the bound selection decides which plan opens;
            // ShowDialog blocks until the quantity window closes, and the grid is not refreshed
            // afterwards.
            var productPlanInfo = SelectedDataItem;
            if (productPlanInfo != null)
            {
                // 创建新的窗体实例
                QuantityIssuedWindow quantityIssuedWindow = new QuantityIssuedWindow(productPlanInfo);

                // 显示新窗体
                quantityIssuedWindow.ShowDialog();
            }
        }

        private void CloseWindow(object parameter)
        {
            // Anything that is not a Window, including null, is ignored.
            Window window = parameter as Window;
            if (window != null)
            {
                window.Close();
            }
        }
    }
}
