// Stand-in for LiveCharts.Wpf (not served here): the series PelroLor builds (PieSeries,
// StackedColumnSeries) with the settings it gives them. They hold their values and draw nothing.
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public abstract class Series : ISeriesView, INotifyPropertyChanged
    {
        private IChartValues values;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; set; }

        public IChartValues Values
        {
            get => values;
            set
            {
                values = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Values)));
            }
        }

        public double StrokeThickness { get; set; }
        public bool DataLabels { get; set; }
        public double FontSize { get; set; }
        public Brush Fill { get; set; }
        public Func<ChartPoint, string> LabelPoint { get; set; }
    }

    public class PieSeries : Series
    {
        public PieLabelPosition LabelPosition { get; set; }
    }

    public class StackedColumnSeries : Series
    {
        public StackMode StackMode { get; set; }
    }
}
