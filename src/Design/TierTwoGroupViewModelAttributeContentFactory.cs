/*
 * Builds the WPF visual that a settings panel shows for a tier-two group attribute. An
 * auto-boolean composite group gets a combined visual: a label bound to the primary attribute's
 * name, a toggle button for the boolean attribute, and the primary attribute's own control. These
 * three are wrapped in an anonymous object that becomes the content of a styled ContentControl.
 * Any other group returns its own CustomVisual unchanged.
 */
using NationalInstruments.Controls.Shell;
using NationalInstruments.InstrumentFramework.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interactivity;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    public sealed class TierTwoGroupViewModelAttributeContentFactory
    {
        /// <summary>
        /// Each style is looked up once, when the type initializes. A resource that is not a Style
        /// makes its cast throw at that point.
        /// </summary>
        private static readonly Style TierTwoControlLabelStyle = (Style)InstrumentPanelsResources.Instance[@"TierTwoControlLabelStyle"];
        private static readonly Style CompositeAutoButtonStyle = (Style)InstrumentPanelsResources.Instance[@"CompositeAutoButtonStyle"];
        private static readonly Style SettingsPanelToggleButtonStyle = (Style)InstrumentPanelsResources.Instance[@"SettingsPanelToggleButtonStyle"];

        public static FrameworkElement GetCustomVisual(ITierTwoGroupViewModelAttribute viewModelAttribute)
        {
            // Only the auto-boolean composite gets the combined layout. Every other group kind
            // falls through to the return at the end.
            var compositeGroup = viewModelAttribute as ITierTwoAutoBooleanGroupViewModelAttribute;
            if (compositeGroup != null)
            {
                FrameworkElement primaryControlVisual = InstrumentPanelsViewContentConverter.GetViewModelControlForSettingsPanel(
                    compositeGroup.PrimaryViewModelAttribute,
                    useDefaultLabel: true);

                FrameworkElement toggleButtonControl = GetToggleButtonControlForSettingsPanel(compositeGroup.AutoBooleanViewModelAttribute);

                TextBlock primaryName = new TextBlock
                {
                    DataContext = compositeGroup.PrimaryViewModelAttribute,
                    Style = TierTwoControlLabelStyle
                };
                Interaction.GetBehaviors(primaryName).Add(new AutoToolTipServiceBehavior());
                // The path "Name" resolves against the DataContext set just above, so the label
                // follows the primary attribute's Name.
                primaryName.SetBinding(TextBlock.TextProperty, @"Name");

                // Members of an anonymous type can be reached only by name through bindings.
                // Renaming any member changes what bindings in CompositeAutoButtonStyle can find.
                var compositeVisual = new
                {
                    PrimaryName = primaryName,
                    ToggleButtonControl = toggleButtonControl,
                    PrimaryControlVisual = primaryControlVisual
                };

                ContentControl compositeGroupVisual = new ContentControl
                {
                    Content = compositeVisual,
                    Style = CompositeAutoButtonStyle
                };
                return compositeGroupVisual;
            }

            return viewModelAttribute.CustomVisual;
        }

        private static FrameworkElement GetToggleButtonControlForSettingsPanel(IBooleanViewModelAttribute booleanViewModelAttribute)
        {
            ShellToggleButton toggleButton = new ShellToggleButton
            {
                Style = SettingsPanelToggleButtonStyle,
                Content = booleanViewModelAttribute.Name
            };
            InstrumentPanelsViewContentConverter.SetDataContextAndCommonBindings(booleanViewModelAttribute, toggleButton, @"CurrentValueAsString");

            // The binding is two-way, so checking or unchecking the button writes CurrentValue
            // back as well as displaying it.
            BindingUtility.SetBinding(toggleButton, ToggleButton.IsCheckedProperty, "CurrentValue", BindingMode.TwoWay);
            return InstrumentPanelsViewContentConverter.CreateFrameworkElementForControl(booleanViewModelAttribute, toggleButton, true);
        }
    }
}
