// Stand-in for LiveCharts (core, not served here). A charting library is a renderer, so this only holds
// the series and values that PelroLor's view models build: SeriesCollection, ChartValues<T>,
// ObservableValue and ChartPoint. It draws nothing.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LiveCharts
{
    public interface IChartValues : IList { }

    public interface ISeriesView
    {
        string Title { get; set; }
        IChartValues Values { get; set; }
    }

    /// <summary>The series of one chart.</summary>
    public class SeriesCollection : ObservableCollection<ISeriesView> { }

    /// <summary>The values of one series.</summary>
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues() { }

        public ChartValues(IEnumerable<T> values) : base(values) { }
    }

    /// <summary>One point of a series, as a label formatter sees it.</summary>
    public class ChartPoint
    {
        public double Y { get; set; }
        public double Participation { get; set; }
        public ISeriesView SeriesView { get; set; }
    }

    public enum StackMode { Values, Percentage }

    public enum PieLabelPosition { InsideSlice, OutsideSlice }
}

namespace LiveCharts.Defaults
{
    /// <summary>A value that tells when it changes.</summary>
    public class ObservableValue : INotifyPropertyChanged
    {
        private double value;

        public ObservableValue(double value) { this.value = value; }

        public event PropertyChangedEventHandler PropertyChanged;

        public double Value
        {
            get => value;
            set
            {
                this.value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }
    }
}
