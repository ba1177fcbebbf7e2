/*
 * Production plan row with order, material, planned amount and product line; the line code is what
 * IProductPlanInfoService filters on.
 */
namespace Talberio.Scada.Model.domain
{
    /// <summary>
    /// MES下发的生产计划
    /// </summary>
    public class ProductPlanInfo
    {
        public int objId { get; set; }
        public string planCode { get; set; }
        public string orderCode { get; set; }
        public string materialCode { get; set; }
        public string materialName { get; set; }
        public int planAmount { get; set; }
        public string productLineCode { get; set; }
    }
}
