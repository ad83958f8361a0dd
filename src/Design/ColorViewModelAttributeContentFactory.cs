/*
 * Builds the read-only settings-panel view of a color attribute: a bordered TextBlock whose border
 * background follows the attribute's CurrentValue and whose text shows ColorBoxText. The text
 * defaults to white, but a data trigger switches it to the label brush when CurrentValue matches
 * fully transparent white, so the text stays readable on an invisible swatch.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using NationalInstruments.InstrumentFramework.Controls;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    public sealed class ColorViewModelAttributeContentFactory : BaseModelAttributeContentFactory<IColorViewModelAttribute>
    {
        /// <summary>
        /// The shared styles and brush are looked up once in the panel resources; a missing key or
        /// wrong type fails in the static initializer.
        /// </summary>
        private static readonly Style _settingsPanelColorAttributeBorderStyle = (Style)InstrumentPanelsResources.Instance["SettingsPanelColorAttributeBorderStyle"];
        private static readonly Style _settingsPanelColorAttributeTextBlockStyle = (Style)InstrumentPanelsResources.Instance["SettingsPanelColorAttributeTextBlockStyle"];
        private static readonly SolidColorBrush _settingsPanelTextColor = (SolidColorBrush)InstrumentPanelsResources.Instance["ControlLabelBrush"];

        protected override FrameworkElement GetReadOnlyControlForSettingsPanel(IColorViewModelAttribute colorViewModelAttribute, bool forTierTwo)
        {
            var textBlock = new TextBlock();
            var border = new Border
            {
                Style = _settingsPanelColorAttributeBorderStyle,
                Child = textBlock
            };

            InstrumentPanelsViewContentConverter.SetDataContextAndCommonBindings(colorViewModelAttribute, border, nameof(IColorViewModelAttribute.ColorBoxText));

            // These bindings use bare property paths, so they resolve against the border's data
            // context, which the text block inherits as its child.
            textBlock.SetBinding(TextBlock.TextProperty, nameof(IColorViewModelAttribute.ColorBoxText));
            border.SetBinding(Border.BackgroundProperty, "CurrentValue");

            var setter = new Setter
            {
                Property = TextBlock.ForegroundProperty,
                Value = Brushes.White
            };

            // The trigger overrides the default white foreground only when the bound value matches
            // the transparent-white string.
            var dataTrigger = new DataTrigger
            {
                Binding = new Binding("CurrentValue"),
                Value = "#00FFFFFF"
            };

            var dataTriggerSetter = new Setter
            {
                Property = TextBlock.ForegroundProperty,
                Value = _settingsPanelTextColor
            };
            dataTrigger.Setters.Add(dataTriggerSetter);

            // A new style is made for each element, based on the shared one, so adding the setter
            // and trigger never alters the shared resource style.
            var textBlockStyle = new Style
            {
                BasedOn = _settingsPanelColorAttributeTextBlockStyle,
                TargetType = typeof(TextBlock)
            };
            textBlockStyle.Setters.Add(setter);
            textBlockStyle.Triggers.Add(dataTrigger);

            textBlock.Style = textBlockStyle;

            // The border, not the text block, is handed on as the control's root content.
            return InstrumentPanelsViewContentConverter.CreateFrameworkElementForControl(colorViewModelAttribute, border, forTierTwo);
        }
    }
}
