/*
 * Reads spaces and space details, and toggles or resets three 0/1 flags per space through the
 * shared UpdateSpace helper. A non-zero inStoreFlag keeps a space out of in-store allocation. A
 * non-zero outStoreFlag keeps it out of out-store selection and single outs. A non-zero
 * unusualFlag keeps it out of both.
 */
using System;
using System.Collections.Generic;
using HighWayIot.Repository.service;
using Talberio.Scada.Model.domain;

namespace Talberio.Scada.Business
{
    /// <summary>
    /// 库存业务：货道、货道明细与货道标识
    /// </summary>
    public sealed class InventoryInfoBusiness
    {
        private static readonly Lazy<InventoryInfoBusiness> lazy = new Lazy<InventoryInfoBusiness>(() => new InventoryInfoBusiness());

        public static InventoryInfoBusiness Instance
        {
            get { return lazy.Value; }
        }

        public delegate void RefreshSpaceDetails(List<BaseSpaceDetail> spaceDetails);
        public event RefreshSpaceDetails RefreshSpaceDetailsEvent;

        private IBaseSpaceInfoService spaceInfoService = RegisterServices.Instance.GetService<IBaseSpaceInfoService>();
        private IBaseSpaceDetailService spaceDetailService = RegisterServices.Instance.GetService<IBaseSpaceDetailService>();

        private InventoryInfoBusiness() { }

        /// <summary>
        /// 仓库的货道，按货道编码排序
        /// </summary>
        public List<BaseSpaceInfo> GetSpaceInfos(string storeCode)
        {
            return spaceInfoService.GetSpaceInfosByStoreCode(storeCode);
        }

        /// <summary>
        /// 货道明细，最早入库的在前；同时通知明细界面刷新
        /// </summary>
        public List<BaseSpaceDetail> GetBaseSpaceDetails(string storeCode, string spaceCode)
        {
            // The same list is both returned and sent to the detail view.
            List<BaseSpaceDetail> spaceDetails = spaceDetailService.GetSpaceDetails(storeCode, spaceCode);
            RefreshSpaceDetailsEvent?.Invoke(spaceDetails);
            return spaceDetails;
        }

        /// <summary>
        /// 切换入库锁定
        /// </summary>
        public bool UpdateInStoreFlag(string storeCode, string spaceCode)
        {
            // The toggle maps 0 to 1 and any non-zero value to 0.
            return UpdateSpace(storeCode, spaceCode, x => x.inStoreFlag = x.inStoreFlag == 0 ? 1 : 0);
        }

        /// <summary>
        /// 切换出库锁定
        /// </summary>
        public bool UpdateOutStoreFlag(string storeCode, string spaceCode)
        {
            return UpdateSpace(storeCode, spaceCode, x => x.outStoreFlag = x.outStoreFlag == 0 ? 1 : 0);
        }

        /// <summary>
        /// 切换异常标识
        /// </summary>
        public bool UpdateUnusualFlag(string storeCode, string spaceCode)
        {
            return UpdateSpace(storeCode, spaceCode, x => x.unusualFlag = x.unusualFlag == 0 ? 1 : 0);
        }

        /// <summary>
        /// 三个标识恢复正常
        /// </summary>
        public bool UpdateSpaceStatus(string storeCode, string spaceCode)
        {
            return UpdateSpace(storeCode, spaceCode, x =>
            {
                x.inStoreFlag = 0;
                x.outStoreFlag = 0;
                x.unusualFlag = 0;
            });
        }

        /// <summary>
        /// Loads the space, applies the change in memory and writes it back. A missing space
        /// returns false and nothing is written.
        /// </summary>
        private bool UpdateSpace(string storeCode, string spaceCode, Action<BaseSpaceInfo> update)
        {
            BaseSpaceInfo spaceInfo = spaceInfoService.GetSpaceInfoBySpaceCode(storeCode, spaceCode);
            if (spaceInfo == null)
            {
                return false;
            }
            update(spaceInfo);
            // The result is whatever the service's update reports.
            return spaceInfoService.UpdateSpaceInfo(spaceInfo);
        }
    }
}
