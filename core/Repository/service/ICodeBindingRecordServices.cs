/*
 * Shell-liner binding records: creating a binding from two barcodes and the shell material,
 * updating a record or finding one by shell code, and lists and counts for the current day used by
 * charts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Talberio.Scada.Model.domain;
using Talberio.Scada.Model.dto;

namespace HighWayIot.Repository.service
{
    public interface ICodeBindingRecordServices
    {
        /// <summary>
        /// 当日绑定数量，按箱壳名称统计
        /// </summary>
        Task<List<CodeBindCharts>> QueryCharts();

        /// <summary>
        /// 当日绑定记录，时间正序
        /// </summary>
        List<CodeBindingRecord> QueryByTime();

        CodeBindingRecord QueryByShell(string boxCode);

        bool BindingCode(string boxCode, string linerCode, BaseMaterialInfo materialInfo);

        bool Update(CodeBindingRecord record);

        /// <summary>
        /// 当日每小时绑定数量：PRODUCT_HOUR, PRODUCT_AMOUNT
        /// </summary>
        List<dynamic> GetHourAmount();
    }
}
