/*
 * Chart row pairing a shell name with its bound count.
 */
namespace Talberio.Scada.Model.dto
{
    /// <summary>
    /// 当日绑定数量（按箱壳名称）
    /// </summary>
    public class CodeBindCharts
    {
        public string BoxName { get; set; }
        public int Amount { get; set; }
    }
}
