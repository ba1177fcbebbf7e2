// Stand-in for the chart library, a renderer that is not served here. It draws nothing: it only
// holds the members the view models use (SeriesCollection, ChartValues<T>, ColumnSeries,
// ObservablePoint) so that they build.
using System.Collections.Generic;
using System.Windows.Media;

namespace LiveCharts
{
    /// <summary>
    /// 图表的系列集合（仅保存，不绘制）
    /// </summary>
    public class SeriesCollection : List<LiveCharts.Wpf.ColumnSeries>
    {
    }

    /// <summary>
    /// 一个系列的数值（仅保存，不绘制）
    /// </summary>
    public class ChartValues<T> : List<T>
    {
    }
}

namespace LiveCharts.Wpf
{
    /// <summary>
    /// 柱状图系列（仅保存属性，不绘制）
    /// </summary>
    public class ColumnSeries
    {
        public string Title { get; set; }

        public System.Collections.IEnumerable Values { get; set; }

        public bool DataLabels { get; set; }

        public Brush Foreground { get; set; }

        public Brush Fill { get; set; }

        public int ScalesYAt { get; set; }

        public double FontSize { get; set; }
    }
}

namespace LiveCharts.Defaults
{
    /// <summary>
    /// 坐标点 (X, Y)
    /// </summary>
    public class ObservablePoint
    {
        public ObservablePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
