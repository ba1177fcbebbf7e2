/*
 * Builds per-material stock summaries for three stores and a column chart for an inventory
 * statistics window. For each of three store codes from AppConfig, init loads space records
 * through InventoryInfoBusiness, groups them by material type, sums their stock per group and
 * fills a bound grid collection, leaving out spaces with no material type. After the three grids
 * are built, RefreshModeStatus asks ISysUserInfoService for status statistics and rebuilds the
 * chart series and its axis labels on the UI dispatcher. The constructor runs init once and
 * RefreshCommand runs it again, while CloseWindowCommand closes the Window passed as the command
 * parameter.
 */
using Talberio.Scada.Business;
using Talberio.Scada.Model.domain;
using HighWayIot.Config;
using HighWayIot.Repository.service;
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Talberio.Scada.UI.viewModel.InventoryInfo
{
    /// <summary>
    /// Holds three read-only stock summaries plus one chart. All of its data is rebuilt together by
    /// init.
    /// </summary>
    public class MaterialStatisticsViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private ISysUserInfoService _sysUserInfoServices;
        private AppConfig appConfig = AppConfig.Instance;
        private InventoryInfoBusiness _inventoryInfoBusiness = InventoryInfoBusiness.Instance;
        private RegisterServices registerServices = RegisterServices.Instance;
        public MaterialStatisticsViewModel()
        {
            // Must be resolved before init() runs below, because the chart step at the end of init
            // calls this service.
            _sysUserInfoServices = registerServices.GetService<ISysUserInfoService>();
            CloseWindowCommand = new GalaSoft.MvvmLight.Command.RelayCommand<object>(t => CloseWindow(t));
            // A refresh reruns the whole of init. Each grid gets a new collection and the chart is
            // cleared and filled again, so nothing from the previous load is kept.
            RefreshCommand = new GalaSoft.MvvmLight.Command.RelayCommand(init);

            // Data is loaded in the constructor, so the grids are filled when the view model is
            // created, before any command is used.
            init();
        }


        /// <summary>
        /// Shell store summary with one row per material type, holding the summed stock of all
        /// spaces of that type.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<BaseSpaceInfo> shellMaterialStockDataGrid;
        public System.Collections.ObjectModel.ObservableCollection<BaseSpaceInfo> ShellMaterialStockDataGrid
        {
            get { return shellMaterialStockDataGrid; }
            set
            {
                shellMaterialStockDataGrid = value;
                RaisePropertyChanged(() => ShellMaterialStockDataGrid);
            }
        }

        /// <summary>
        /// Liner store summary, built the same way as the shell grid.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<BaseSpaceInfo> linerMaterialStockDataGrid;
        public System.Collections.ObjectModel.ObservableCollection<BaseSpaceInfo> LinerMaterialStockDataGrid
        {
            get { return linerMaterialStockDataGrid; }
            set
            {
                linerMaterialStockDataGrid = value;
                RaisePropertyChanged(() => LinerMaterialStockDataGrid);
            }
        }

        /// <summary>
        /// Summary for the store configured as foamBeforeStoreCode, built the same way as the other
        /// two grids.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<BaseSpaceInfo> foamBeforeMaterialStockDataGrid;
        public System.Collections.ObjectModel.ObservableCollection<BaseSpaceInfo> FoamBeforeMaterialStockDataGrid
        {
            get { return foamBeforeMaterialStockDataGrid; }
            set
            {
                foamBeforeMaterialStockDataGrid = value;
                RaisePropertyChanged(() => FoamBeforeMaterialStockDataGrid);
            }
        }

        /// <summary>
        /// 刷新命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand RefreshCommand { get; set; }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand<object> CloseWindowCommand { get; set; }

        /// <summary>
        /// 页面初始化
        /// </summary>
        private void init()
        {
            // Assigning a new collection through the property raises a change notification, so the
            // grid rebinds and the old rows are dropped rather than cleared.
            ShellMaterialStockDataGrid = new System.Collections.ObjectModel.ObservableCollection<BaseSpaceInfo>();
            List<BaseSpaceInfo> shellSpaceInfList = _inventoryInfoBusiness.GetSpaceInfos(appConfig.shellStoreCode);
            // Example: spaces (A, stock 3), (A, stock 2) and (B, stock 1) give the rows A = 5 and
            // B = 1. The row's typeNameA is taken from the first space in each group.
            IEnumerable<BaseSpaceInfo> displayData = from m in shellSpaceInfList
                                                     group m by m.materialType into g
                                                     select new BaseSpaceInfo
                                                     {
                                                         materialType = g.Key,
                                                         typeNameA = g.First().typeNameA,
                                                         spaceStock = g.Sum(m => m.spaceStock)
                                                     };
            foreach (var item in displayData)
            {
                // Spaces with no material type form their own group under a null or empty key.
                // That group is skipped so unassigned spaces do not show up as a row.
                if (string.IsNullOrEmpty(item.materialType))
                {
                    continue;
                }
                // The grouped query is lazy, so it is evaluated here in the loop, and each result
                // is copied into a new BaseSpaceInfo for the grid.
                ShellMaterialStockDataGrid.Add(new BaseSpaceInfo()
                {
                    materialType = item.materialType,
                    typeNameA = item.typeNameA,
                    spaceStock = item.spaceStock
                });
            }

            // Same grouping and filtering as the shell grid, applied to the liner store's spaces.
            LinerMaterialStockDataGrid = new System.Collections.ObjectModel.ObservableCollection<BaseSpaceInfo>();
            List<BaseSpaceInfo> linerSpaceInfList = _inventoryInfoBusiness.GetSpaceInfos(appConfig.linerStoreCode);
            IEnumerable<BaseSpaceInfo> linerDisplayData = from m in linerSpaceInfList
                                                          group m by m.materialType into g
                                                          select new BaseSpaceInfo
                                                          {
                                                              materialType = g.Key,
                                                              typeNameA = g.First().typeNameA,
                                                              spaceStock = g.Sum(m => m.spaceStock)
                                                          };
            foreach (var item in linerDisplayData)
            {
                if (string.IsNullOrEmpty(item.materialType))
                {
                    continue;
                }
                LinerMaterialStockDataGrid.Add(new BaseSpaceInfo()
                {
                    materialType = item.materialType,
                    typeNameA = item.typeNameA,
                    spaceStock = item.spaceStock
                });
            }

            // Same grouping and filtering again, applied to the store named by
            // foamBeforeStoreCode.
            FoamBeforeMaterialStockDataGrid = new System.Collections.ObjectModel.ObservableCollection<BaseSpaceInfo>();
            List<BaseSpaceInfo> foamSpaceInfList = _inventoryInfoBusiness.GetSpaceInfos(appConfig.foamBeforeStoreCode);
            IEnumerable<BaseSpaceInfo> foamDisplayData = from m in foamSpaceInfList
                                                         group m by m.materialType into g
                                                         select new BaseSpaceInfo
                                                         {
                                                             materialType = g.Key,
                                                             typeNameA = g.First().typeNameA,
                                                             spaceStock = g.Sum(m => m.spaceStock)
                                                         };
            foreach (var item in foamDisplayData)
            {
                if (string.IsNullOrEmpty(item.materialType))
                {
                    continue;
                }
                FoamBeforeMaterialStockDataGrid.Add(new BaseSpaceInfo()
                {
                    materialType = item.materialType,
                    typeNameA = item.typeNameA,
                    spaceStock = item.spaceStock
                });
            }

            // The chart is refreshed last, after all three grids have been rebuilt.
            RefreshModeStatus();
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="parameter"></param>
        private void CloseWindow(object parameter)
        {
            // The as-cast yields null for anything that is not a Window, so a missing or wrong
            // parameter makes the command do nothing.
            Window win = parameter as Window;
            if (win != null)
            {
                win.Close();
            }
        }

        /// <summary>
        /// Setter raises a change notification, so the chart axis rebinds to each new label list.
        /// </summary>
        List<string> modeTypeList;
        public List<string> ModeTypeList
        {
            get { return modeTypeList; }
            set { modeTypeList = value; RaisePropertyChanged(() => ModeTypeList); }
        }


        /// <summary>
        /// The chart keeps this one instance and updates it with Clear and Add. The setter raises
        /// no notification, so a replaced collection would not reach the view.
        /// </summary>
        SeriesCollection achievement = new SeriesCollection();
        public SeriesCollection Achievement
        {
            get { return achievement; }
            set { achievement = value; }
        }

        /// <summary>
        /// 生产相关状态统计
        /// </summary>
        private void RefreshModeStatus()
        {
            try
            {
                // The lambda runs on the UI thread. Invoke returns once the lambda reaches its
                // first await, and the chart is filled later on the UI thread when the statistics
                // arrive.
                Application.Current.Dispatcher.Invoke(new Action(async () =>
                {
                    var modeStatus = await _sysUserInfoServices.StatisticalModelStatus();
                    // A null result leaves the previous chart and labels as they were.
                    if (modeStatus != null)
                    {
                        // Old series are removed so the chart holds only the one column series
                        // added below.
                        if (Achievement.Count != 0)
                            Achievement.Clear();
                        ModeTypeList = new List<string>();
                        var ChartValues = new ChartValues<double>();
                        int hour = 0;
                        // Values and labels are appended in the same order, so the label at index
                        // i names the column at index i.
                        foreach (var item in modeStatus)
                        {
                            // Each YValue passes through Convert.ToInt32, so the chart only shows
                            // whole numbers.
                            ChartValues.Add(Convert.ToInt32(item.YValue));
                            ModeTypeList.Add(item.XValue);
                            hour++;
                        }
                        // A single column series bound to the first Y axis (index 0), with data
                        // labels drawn on the columns.
                        Achievement.Add(new ColumnSeries
                        {
                            DataLabels = true,
                            Title = "夹具状态",
                            ScalesYAt = 0,
                            Values = ChartValues,
                            Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(15, 209, 226)),
                            Foreground = Brushes.CadetBlue,
                            FontSize = 18
                        });
                    }
                }));
            }
            catch (System.Exception)
            {
            }
        }
    }
}
