// Stands in for the host framework's NationalInstruments.InstrumentFramework.Controls.InstrumentPanelsResources: the
// shared resources of the instrument panels' layouts, by key.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NationalInstruments.InstrumentFramework.Controls
{
    public sealed class InstrumentPanelsResources : ResourceDictionary
    {
        private static InstrumentPanelsResources _instance;

        private InstrumentPanelsResources()
        {
            var splitterStyle = new Style(typeof(GridSplitter));
            splitterStyle.Setters.Add(new Setter(FrameworkElement.HeightProperty, 5.0));
            splitterStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            Add("SmallPanelsSplitterStyle", splitterStyle);
            Add("BackgroundDisplayTextBrush", new SolidColorBrush(Colors.Gray));
        }

        public static InstrumentPanelsResources Instance => _instance ?? (_instance = new InstrumentPanelsResources());
    }
}
