/*
 * Hosts the inventory screen's content area: one shell and one liner inventory control are built
 * with the view model, the shell control is shown first, and InventoryOnClickCommand swaps
 * InventoryControl between the two by a string parameter, raising the change so the bound view
 * redraws.
 */
using Talberio.Scada.UI.Page.InventoryInfo;
using GalaSoft.MvvmLight;
using HighWayIot.Log4net;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using System;
using Talberio.Scada.Model.domain;

namespace Talberio.Scada.UI.viewModel.InventoryInfo
{
    public class InventoryInfoViewModel : ViewModelBase
    {
        public UserControl _content;
        private LogHelper logHelper = LogHelper.Instance;
        /// <summary>
        /// Both controls are built once and reused, so a control keeps its state when switched away
        /// and back again.
        /// </summary>
        private ShellInventory shellInventory = new ShellInventory();
        private LinerInventory linerInventory = new LinerInventory();

        public InventoryInfoViewModel()
        {

            InventoryOnClickCommand = new RelayCommand<object>((obj) => InventoryOnClick(obj), false);

            InventoryControl = shellInventory;
        }

        public UserControl InventoryControl
        {
            get
            {
                return _content;
            }
            set
            {
                _content = value;
                RaisePropertyChanged("InventoryControl");
            }
        }

        public RelayCommand<object> InventoryOnClickCommand { get; set; }

        #region Command Func

        private void InventoryOnClick(object obj)
        {
            try
            {
                string name = obj as string;
                // A null parameter, a non-string parameter (the as cast yields null) or an unknown
                // name all fall back to the shell control.
                switch (name)
                {
                    case "shellInventory":
                        InventoryControl = shellInventory;
                        break;
                    case "linerInventory":
                        InventoryControl = linerInventory;
                        break;
                    default:
                        InventoryControl = shellInventory;
                        break;
                }
            }
            catch (Exception ex)
            {
                logHelper.Error("界面跳转逻辑异常", ex);
            }
        }

        #endregion

    }
}
