/*
 * Shows the detail records of one storage space, identified by a store code and a space code, in a
 * grid that can be filtered by exact material code or name. Query fetches the details from
 * InventoryInfoBusiness, applies the filter and passes the list to RefreshSpaceDetails.
 * RefreshSpaceDetails is also subscribed to the business object's RefreshSpaceDetailsEvent, so
 * data pushed from there replaces the grid as well. The constructor loads nothing, so the grid
 * stays null until Query, Reset or that event runs. Cleanup removes the subscription.
 */
using Talberio.Scada.Business;
using Talberio.Scada.Model.domain;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Talberio.Scada.UI.viewModel.InventoryInfo
{
    public class SpaceDetailViewModel: GalaSoft.MvvmLight.ViewModelBase
    {
        private string materialCodeSearch;
        public string MaterialCodeSearch
        {
            get { return materialCodeSearch; }
            set
            {
                materialCodeSearch = value;
                RaisePropertyChanged("MaterialCodeSearch");
            }
        }
        private string materialNameSearch;
        public string MaterialNameSearch
        {
            get { return materialNameSearch; }
            set
            {
                materialNameSearch = value;
                RaisePropertyChanged("MaterialNameSearch");
            }
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand<object> CloseWindowCommand { get; set; }
        /// <summary>
        /// 刷新命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand QueryCommand { get; set; }

        /// <summary>
        /// 重置命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ResetCommand { get; set; }

        private InventoryInfoBusiness inventoryInfoBusiness = InventoryInfoBusiness.Instance;

        private string storeCode = string.Empty;
        private string spaceCode = string.Empty;

        private string titleName = string.Empty;
        /// <summary>
        /// 窗口标题
        /// </summary>
        public string TitleName {
            get { return titleName; }
            set
            {
                titleName = value;
                RaisePropertyChanged("TitleName");
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<BaseSpaceDetail> spaceDetailDataGrid;
        public System.Collections.ObjectModel.ObservableCollection<BaseSpaceDetail> SpaceDetailDataGrid
        {
            get { return spaceDetailDataGrid; }
            set
            {
                spaceDetailDataGrid = value;
                RaisePropertyChanged(() => SpaceDetailDataGrid);
            }
        }

        /// <summary>
        /// The event subscription links this instance to the singleton business object. Cleanup
        /// must run when the window closes, or the handler keeps this view model alive and still
        /// receiving updates.
        /// </summary>
        public SpaceDetailViewModel(string storeCode,string spaceCode)
        {
            CloseWindowCommand = new GalaSoft.MvvmLight.Command.RelayCommand<object>(t => CloseWindow(t));
            QueryCommand = new GalaSoft.MvvmLight.Command.RelayCommand(Query);
            ResetCommand = new GalaSoft.MvvmLight.Command.RelayCommand(Reset);
            //注册刷新货道详情的事件
            inventoryInfoBusiness.RefreshSpaceDetailsEvent += RefreshSpaceDetails;
            this.storeCode = storeCode;
            this.spaceCode = spaceCode;
            TitleName = "货道明细信息";
        }
        /// <summary>
        /// 窗口关闭后注销刷新货道详情的事件
        /// </summary>
        public override void Cleanup()
        {
            inventoryInfoBusiness.RefreshSpaceDetailsEvent -= RefreshSpaceDetails;
            base.Cleanup();
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="parameter"></param>
        private void CloseWindow(object parameter)
        {
            Window win = parameter as Window;
            if (win != null)
            {
                win.Close();
            }
        }

        /// <summary>
        /// 库存查询
        /// </summary>
        private void Query()
        {
            // Fetches every detail record for the space this window was opened with.
            List<BaseSpaceDetail> spaceDeatils = inventoryInfoBusiness.GetBaseSpaceDetails(storeCode, spaceCode);
            // The code filter takes priority: when both fields are filled, the name is ignored.
            // Both filters use exact equality, so a partial code or name matches nothing.
            if (!string.IsNullOrEmpty(materialCodeSearch))
            {
              spaceDeatils =  spaceDeatils.Where(x => x.materialCode==materialCodeSearch).ToList();
            }
            else if (!string.IsNullOrEmpty(materialNameSearch))
            {
                spaceDeatils = spaceDeatils.Where(x => x.materialName == materialNameSearch).ToList();
            }
            RefreshSpaceDetails(spaceDeatils);
        }
        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            // Both fields are cleared through their properties so the bound text boxes empty too.
            // Query then reloads without any filter.
            MaterialCodeSearch = string.Empty;
            MaterialNameSearch = string.Empty;
            Query();
        }
        /// <summary>
        /// 刷新货道详情
        /// </summary>
        /// <param name="spaceDetails"></param>
        private void RefreshSpaceDetails(List<BaseSpaceDetail> spaceDetails)
        {
            // A new collection is created on each call, so the grid rebinds. A null list leaves
            // the grid empty rather than null.
            SpaceDetailDataGrid = new System.Collections.ObjectModel.ObservableCollection<BaseSpaceDetail>();
            if (spaceDetails != null)
            {
                spaceDetails.ForEach(arg =>
                {
                    SpaceDetailDataGrid.Add(arg);
                });
            }
        }
    }
}
