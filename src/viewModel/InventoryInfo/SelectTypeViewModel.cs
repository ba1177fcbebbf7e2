/*
 * Lets the user assign or clear one of three material model slots (A, B or C) on a single storage
 * space identified by a space code. The constructor takes the slot to preselect (1 to 3) and the
 * space code. Load and searchData fill MaterialDataGrid with materials from getShellAndLiner,
 * using subclass "200" for codes containing "XK" and "500" otherwise. A row click copies the grid
 * selection into PlanInfo. Save writes PlanInfo's code and name into the chosen slot of the space
 * record, Clear sets that slot to null, and both then raise closeEvent and the two static
 * page-refresh events. The three option flags behave as a radio group.
 */
using HighWayIot.Config;
using HighWayIot.Log4net;
using HighWayIot.Repository.service;
using HighWayIot.Repository.service.Impl;
using Talberio.Scada.Model.domain;
using Talberio.Scada.UI.Page.InventoryInfo;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace Talberio.Scada.UI.viewModel.InventoryInfo
{
    public class SelectTypeViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// 刷新Shell页面
        /// </summary>
        /// <returns></returns>
        public delegate Task RefreshShellPage();

        /// <summary>
        /// 刷新Liner页面
        /// </summary>
        /// <returns></returns>
        public delegate Task RefreshLinerPage();

        /// <summary>
        /// 关闭窗口
        /// </summary>
        public delegate void close();
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public event close closeEvent;

        /// <summary>
        /// Both refresh events are static, so their handlers are shared by every instance and fire
        /// after a save or clear from any dialog.
        /// </summary>
        public static event RefreshShellPage RefreshShellPageEvent;

        public static event RefreshLinerPage RefreshLinerPageEvent;
        /// <summary>
        /// This constructor creates no commands, no grid collection and loads nothing, so
        /// MaterialDataGrid stays null.
        /// </summary>
        public SelectTypeViewModel() { }
        /// <summary>
        /// 查询命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand QueryCommand { get; set; }

        /// <summary>
        /// 清除命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand deleteCommand { get; set; }

        /// <summary>
        /// 保存修改
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand SaveCommand { get; set; }

        public SelectTypeViewModel(int ncount, string spaceCode)
        {
            QueryCommand = new GalaSoft.MvvmLight.Command.RelayCommand(searchData);
            SaveCommand = new GalaSoft.MvvmLight.Command.RelayCommand(updateDirection);
            deleteCommand = new GalaSoft.MvvmLight.Command.RelayCommand(deleteModel);
            // Must be set before Load, which reads it. A null space code makes Load throw, and
            // that exception is caught and logged.
            spaceCodes = spaceCode;
            MouseClickCommand = new GalaSoft.MvvmLight.Command.RelayCommand<object>(MouseClick);
            // The collection has to exist before Load, which clears it and adds to it.
            materialDataGrid = new System.Collections.ObjectModel.ObservableCollection<BaseMaterialInfo>();
            Console.WriteLine(spaceCode);
            Load();
            // Values 1, 2 and 3 preselect slot A, B or C. Any other value leaves no slot selected,
            // and Save and Clear then only show a prompt.
            if (ncount == 1)
            {
                IsSelectedOptionA = true;
            }
            else if (ncount == 2)
            {
                IsSelectedOptionB = true;
            }
            else if (ncount == 3)
            {
                IsSelectedOptionC = true;
            }
        }

        private AppConfig appConfig = AppConfig.Instance;
        private LogHelper logHelper = HighWayIot.Log4net.LogHelper.Instance;
        private ShellInventory shellInventory = new ShellInventory();
        private LinerInventory linerInventory = new LinerInventory();
        private IBaseMaterialInfoService baseMaterialInfoService = new BaseMaterialInfoServiceImpl();
        private IBaseSpaceInfoService baseSpaceInfoService = new BaseSpaceInfoServiceImpl();
        private string spaceCodes = string.Empty;
        public void Load()
        {
            try
            {

                List<BaseMaterialInfo> list = null;
                // Here "XK" may appear anywhere in the code, whereas deleteModel and
                // updateDirection test only the first two characters.
                if (spaceCodes.Contains("XK"))
                {
                    list = baseMaterialInfoService.getShellAndLiner().Where(x => x.MaterialSubclass == "200").ToList();
                }
                else
                {
                    list = baseMaterialInfoService.getShellAndLiner().Where(x => x.MaterialSubclass == "500").ToList();
                }
                if (list == null)
                {
                    return;
                }
                MaterialDataGrid.Clear();
                // Rows are added on the UI thread through the dispatcher, because the collection
                // is bound to the grid.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (BaseMaterialInfo material in list)
                    {
                        MaterialDataGrid.Add(material);
                    }
                }));
            }
            catch (Exception ex)
            {
                // Errors are logged with their message only and are not rethrown, so the dialog
                // opens with whatever rows were added before the failure.
                logHelper.Error(ex.Message.ToString(), null);
            }
        }


        private ObservableCollection<BaseMaterialInfo> materialDataGrid;
        public ObservableCollection<BaseMaterialInfo> MaterialDataGrid
        {
            get { return materialDataGrid; }
            set
            {
                materialDataGrid = value;
                RaisePropertyChanged((() => MaterialDataGrid));
            }
        }

        private BaseMaterialInfo selectedDataItem;
        public BaseMaterialInfo SelectedDataItem
        {
            get { return selectedDataItem; }
            set
            {
                selectedDataItem = value;
                RaisePropertyChanged("SelectedDataItem");
            }
        }


        public GalaSoft.MvvmLight.Command.RelayCommand<object> MouseClickCommand { get; set; }

        /// <summary>
        /// Starts as an empty material, so a save before any row is clicked writes this empty
        /// object's code and name into the slot.
        /// </summary>
        private BaseMaterialInfo planInfo = new BaseMaterialInfo();
        private string searchText;
        private bool _isSelectedOptionA;
        private bool _isSelectedOptionB;
        private bool _isSelectedOptionC;

        public void MouseClick(object obj)
        {
            // Reads the bound SelectedDataItem rather than the command parameter. A click with no
            // selected row keeps the previous PlanInfo.
            BaseMaterialInfo info = SelectedDataItem;
            if (info != null)
            {
                PlanInfo = info;
            }
        }

        public BaseMaterialInfo PlanInfo
        {
            get { return planInfo; }
            set
            {
                planInfo = value;
                RaisePropertyChanged("PlanInfo");
            }
        }

        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value;
                RaisePropertyChanged("SearchText");
            }
        }

        public bool IsSelectedOptionA
        {
            get { return _isSelectedOptionA; }
            set
            {
                // The equality check ends the chain of setter calls. Example: with A true, setting
                // B true sets A false (A's setter stops there because the value is now false), and
                // setting C false changes nothing.
                if (_isSelectedOptionA != value)
                {
                    _isSelectedOptionA = value;
                    RaisePropertyChanged("IsSelectedOptionA");
                    if (_isSelectedOptionA)
                    {
                        IsSelectedOptionB = false;
                        IsSelectedOptionC = false;
                    }
                }
            }
        }

        public bool IsSelectedOptionB
        {
            get { return _isSelectedOptionB; }
            set
            {
                if (_isSelectedOptionB != value)
                {
                    _isSelectedOptionB = value;
                    RaisePropertyChanged("IsSelectedOptionB");
                    if (_isSelectedOptionB)
                    {
                        IsSelectedOptionA = false;
                        IsSelectedOptionC = false;
                    }
                }
            }
        }

        public bool IsSelectedOptionC
        {
            get { return _isSelectedOptionC; }
            set
            {
                if (_isSelectedOptionC != value)
                {
                    _isSelectedOptionC = value;
                    RaisePropertyChanged("IsSelectedOptionC");
                    if (_isSelectedOptionC)
                    {
                        IsSelectedOptionA = false;
                        IsSelectedOptionB = false;
                    }
                }
            }
        }

        /// <summary>
        /// 清除型号
        /// </summary>
        private async void deleteModel()
        {
            // With no slot chosen, the method stops after the prompt, and no events are raised.
            if (!IsSelectedOptionA && !IsSelectedOptionB && !IsSelectedOptionC)
            {
                MessageBox.Show("请至少选择一个型号！");
                return;
            }
            // A code starting with "XK" maps to the shell store and every other code to the liner
            // store. A code shorter than two characters makes Substring throw here.
            string storeCode = spaceCodes.Substring(0, 2).Equals("XK") ? appConfig.shellStoreCode : appConfig.linerStoreCode;
            BaseSpaceInfo space = baseSpaceInfoService.GetSpaceInfoBySpaceCode(storeCode, spaceCodes);

            // Only the first true flag is used; the radio-group setters keep at most one flag
            // true.
            if (IsSelectedOptionA)
            {
                space.materialType = null;
                space.typeNameA = null;
            }
            else if (IsSelectedOptionB)
            {
                space.typeCodeB = null;
                space.typeNameB = null;
            }
            else if (IsSelectedOptionC)
            {
                space.typeCodeC = null;
                space.typeNameC = null;
            }

            // The whole space record is written back, but only the chosen slot's code and name
            // pair has changed.
            bool result = baseSpaceInfoService.UpdateSpaceInfo(space);
            if (result)
            {
                MessageBox.Show("清除型号成功!");
            }
            // The close and both refresh events fire whether or not the update succeeded, and both
            // pages refresh whichever store the space belongs to.
            if (closeEvent != null)
                closeEvent();

            if (RefreshShellPageEvent != null)
                RefreshShellPageEvent();

            if (RefreshLinerPageEvent != null)
                RefreshLinerPageEvent();
        }
        /// <summary>
        /// 保存车位型号
        /// </summary>
        private async void updateDirection()
        {
            if (!IsSelectedOptionA && !IsSelectedOptionB && !IsSelectedOptionC)
            {
                MessageBox.Show("请至少选择一个型号！");
                return;
            }
            // Same store mapping as in deleteModel: a code starting with "XK" uses the shell
            // store, otherwise the liner store.
            string storeCode = spaceCodes.Substring(0, 2).Equals("XK") ? appConfig.shellStoreCode : appConfig.linerStoreCode;
            BaseSpaceInfo space = baseSpaceInfoService.GetSpaceInfoBySpaceCode(storeCode, spaceCodes);

            // The material code and name of the clicked row go into the chosen slot. For slot A,
            // the code is stored in materialType.
            if (IsSelectedOptionA)
            {
                space.materialType = PlanInfo.MaterialCode;
                space.typeNameA = PlanInfo.MaterialName;
            }
            else if (IsSelectedOptionB)
            {
                space.typeCodeB = PlanInfo.MaterialCode;
                space.typeNameB = PlanInfo.MaterialName;
            }
            else if (IsSelectedOptionC)
            {
                space.typeCodeC = PlanInfo.MaterialCode;
                space.typeNameC = PlanInfo.MaterialName;
            }

            // As with Clear, the events below fire regardless of this result.
            bool result = baseSpaceInfoService.UpdateSpaceInfo(space);
            if (result)
            {
                MessageBox.Show("型号设置成功");
            }

            if (closeEvent != null)
                closeEvent();

            if (RefreshShellPageEvent != null)
                RefreshShellPageEvent();

            if (RefreshLinerPageEvent != null)
                RefreshLinerPageEvent();
        }
        /// <summary>
        /// 查询
        /// </summary>
        private async void searchData()
        {
            try
            {
                List<BaseMaterialInfo> list = null;
                // Empty search text does nothing: the grid keeps its current rows and the full
                // list is not reloaded.
                if (!string.IsNullOrEmpty(searchText))
                {
                    if (spaceCodes.Contains("XK"))
                    {
                        // Matching is an ordinal, case-sensitive substring test on either name or
                        // code. A material with a null name or code throws, and the exception is
                        // caught and logged.
                        list = baseMaterialInfoService.getShellAndLiner().
                               Where(x => x.MaterialSubclass == "200" && (x.MaterialName.Contains(searchText) || x.MaterialCode.Contains(searchText))).ToList();
                    }
                    else
                    {
                        list = baseMaterialInfoService.getShellAndLiner().
                               Where(x => x.MaterialSubclass == "500" && (x.MaterialName.Contains(searchText) || x.MaterialCode.Contains(searchText))).ToList();
                    }
                    if (list == null)
                    {
                        return;
                    }
                    MaterialDataGrid.Clear();
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (BaseMaterialInfo material in list)
                        {
                            MaterialDataGrid.Add(material);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                logHelper.Error(ex.Message.ToString(), null);
            }
        }

    }
}
