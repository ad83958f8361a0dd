using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NationalInstruments.Controls.Shell;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// A factory that produces a visual for the Enum ViewModel.
    /// </summary>
    public sealed class EnumViewModelAttributeContentFactory : BaseModelAttributeContentFactory<IEnumViewModelAttribute>
    {
        /// <summary>
        /// Resolved once when the type is first used, so the resource must exist by then.
        /// </summary>
        private static readonly Style _settingsPanelComboBoxStyle = (Style)InstrumentPanelsResources.Instance["SettingsPanelComboBoxStyle"];
    
        /// <summary>
        /// Gets the control for the given model for the settings panel.
        /// </summary>
        /// <param name="enumViewModelAttribute">
        /// The model that this factory will get a visual for.  If
        /// the model is not an ViewModelValueRepresentation of the correct type, the factory returns null.
        /// </param>
        /// <param name="forTierTwo">True if this attribute will be added to the settings panel's tier two bar; else false.</param>
        protected override FrameworkElement GetReadOnlyControlForSettingsPanel(IEnumViewModelAttribute enumViewModelAttribute, bool forTierTwo)
        {
            return InstrumentPanelsViewContentConverter.CreateReadonlyControlForSettingsPanel(enumViewModelAttribute, forTierTwo, nameof(IEnumViewModelAttribute.CurrentValueAsString));
        }

        /// <summary>
        /// Creates the read write control.
        /// </summary>
        /// <param name="enumViewModelAttribute">The enum view model.</param>
        /// <param name="forTierTwo">True if this attribute will be added to the settings panel's tier two bar; else false.</param>
        /// <returns>A control for the ValueRepresentationModel.</returns>
        protected override FrameworkElement GetReadWriteControlForSettingsPanel(IEnumViewModelAttribute enumViewModelAttribute, bool forTierTwo)
        {
            var comboBox = new ShellComboBox
            {
                Style = _settingsPanelComboBoxStyle,
                SelectedValuePath = nameof(ItemLabelAttribute.Label),
                IsEditable = enumViewModelAttribute.AcceptsUserInput,
                OpenOnEdit = true,
                Padding = (Thickness)InstrumentPanelsResources.Instance["SettingsPanelComboBoxPadding"]
            };

            InstrumentPanelsViewContentConverter.SetDataContextAndCommonBindings(enumViewModelAttribute, comboBox, nameof(IEnumViewModelAttribute.CurrentValueAsString));
            BindingUtility.SetBinding(comboBox, ComboBoxExtensions.ItemsSourceProperty, nameof(IEnumViewModelAttribute.SupportedValuesAndInformation), BindingMode.OneWay, new SupportedValuesAndInformationToCommandParameterChoiceConverter());
            BindingUtility.SetBinding(comboBox, ShellComboBox.StateProperty, nameof(IEnumViewModelAttribute.State), BindingMode.OneWay);

            // Editable combos push the selection only when the drop-down closes, and typed text on
            // lost focus, so browsing the list does not commit every item passed over.
            if (enumViewModelAttribute.AcceptsUserInput)
            {
                var viewModelBinding = new Binding
                {
                    Path = new PropertyPath(nameof(IEnumViewModelAttribute.CurrentValueAsString)),
                    UpdateSourceTrigger = UpdateSourceTrigger.Explicit, Mode = BindingMode.TwoWay
                };
                // Explicit trigger: the source is written only by the UpdateSource call in
                // DropDownClosed.
                comboBox.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, viewModelBinding);

                comboBox.DropDownClosed += (sender, args) =>
                {
                    comboBox.GetBindingExpression(System.Windows.Controls.Primitives.Selector.SelectedValueProperty)?.UpdateSource();
                };

                var textBinding = new Binding
                {
                    Path = new PropertyPath(nameof(IEnumViewModelAttribute.CurrentValueAsString)), 
                    UpdateSourceTrigger = UpdateSourceTrigger.LostFocus, 
                    Mode = BindingMode.TwoWay
                };
                comboBox.SetBinding(ComboBox.TextProperty, textBinding);
            }
            else
            {
                // Non-editable combos commit the selection as soon as it changes.
                BindingUtility.SetBinding(comboBox, System.Windows.Controls.Primitives.Selector.SelectedValueProperty, nameof(IEnumViewModelAttribute.CurrentValueAsString), BindingMode.TwoWay);
            }

            return InstrumentPanelsViewContentConverter.CreateFrameworkElementForControl(enumViewModelAttribute, comboBox, forTierTwo);
        }
    }
}
