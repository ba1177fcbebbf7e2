namespace Talberio.Scada.Model.dto
{
    /// <summary>
    /// 夹具状态统计：XValue 状态，YValue 数量
    /// </summary>
    public class ModelStatusCharts
    {
        public string XValue { get; set; }
        public int YValue { get; set; }
    }
}
