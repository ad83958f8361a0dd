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
            Add("ControlLabelBrush", new SolidColorBrush(Colors.Black));
            Add("SettingsPanelStringControlStyle", new Style(typeof(TextBox)));
            Add("SettingsPanelNumericTextBoxInt64ControlStyle", new Style(typeof(TextBox)));
            Add("SettingsPanelNumericTextBoxDoubleStyle", new Style(typeof(TextBox)));
            Add("SettingsPanelComboBoxStyle", new Style(typeof(ComboBox)));
            Add("SettingsPanelComboBoxPadding", new Thickness(4, 2, 4, 2));
            Add("SettingsPanelColorAttributeBorderStyle", new Style(typeof(Border)));
            Add("SettingsPanelColorAttributeTextBlockStyle", new Style(typeof(TextBlock)));
            Add("TierTwoContentMarginWithLeftPane", new Thickness(8, 0, 0, 0));
            Add("TierTwoContentMarginWithoutLeftPane", new Thickness(0));
            Add("SettingsPanelWidth", 300.0);
            Add("TierTwoControlWidth", 200.0);
            Add("TierTwoPopupControlWidth", 160.0);
            Add("TierTwoPopupStyle", new Style(typeof(System.Windows.Controls.Primitives.Popup)));
            Add("TierTwoPopupBorderStyle", new Style(typeof(Border)));
            Add("SettingsButtonStyle", new Style(typeof(System.Windows.Controls.Primitives.ButtonBase)));
        }

        public static InstrumentPanelsResources Instance => _instance ?? (_instance = new InstrumentPanelsResources());
    }
}
