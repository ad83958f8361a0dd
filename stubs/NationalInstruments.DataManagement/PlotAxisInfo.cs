// Stands in for the host framework's data viewer (NationalInstruments.DataManagement.Design): what a graph needs to know
// of a plot's axis: whether the plot shows, its range and its units.
using NationalInstruments.Controls;

namespace NationalInstruments.DataManagement.Design
{
    public interface IPlotAxisInfo
    {
        bool IsPlotVisible { get; }

        Range<double>? PlotRange { get; }

        string Units { get; }
    }
}
