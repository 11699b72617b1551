// Stand-in for the charting controls of the WPF Toolkit (assembly
// System.Windows.Controls.DataVisualization.Toolkit), which no package registry here serves: only
// the members the register polling view uses, holding their values. It draws nothing.
using System.Collections;
using System.Collections.ObjectModel;

namespace System.Windows.Controls.DataVisualization
{
    public class Legend : Control
    {
    }

    namespace Charting
    {
        public enum AxisOrientation { None, X, Y }

        public class Chart : Control
        {
            public Style LegendStyle { get; set; }
            public Collection<LineSeries> Series { get; } = new Collection<LineSeries>();
        }

        public class LineSeries : Control
        {
            public IEnumerable ItemsSource { get; set; }
            public string DependentValuePath { get; set; }
            public string IndependentValuePath { get; set; }
            public bool IsSelectionEnabled { get; set; }
            public LinearAxis IndependentAxis { get; set; }
            public LinearAxis DependentRangeAxis { get; set; }
        }

        public class LinearAxis : Control
        {
            public AxisOrientation Orientation { get; set; }
            public object Title { get; set; }
            public double? Interval { get; set; }
            public bool ShowGridLines { get; set; }
            public double? Minimum { get; set; }
            public double? Maximum { get; set; }
        }
    }
}
