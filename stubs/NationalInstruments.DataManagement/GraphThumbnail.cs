// Stands in for the host framework's data viewer thumbnail graph (NationalInstruments.Controls, in the data viewer's
// assembly): the small graph over the whole history, whose adapter maps it onto the main graph, and where the mouse
// may move or resize the range it shows.
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.Controls
{
    public class GraphThumbnail : Control
    {
        public GraphAdapter GraphAdapter { get; set; } = new StaticDataThumbnailGraphAdapter();

        public RangeCursorMouseInteractionAreas MouseInteractionAreas { get; set; }

        public Size GetPlotAreaSize(bool includeLabelSpace) => new Size(ActualWidth, ActualHeight);
    }
}
