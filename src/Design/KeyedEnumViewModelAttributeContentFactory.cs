using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Provides value editor content for <see cref="IKeyedEnumViewModelAttribute"/>.
    /// </summary>
    public sealed class KeyedEnumViewModelAttributeContentFactory : BaseModelAttributeContentFactory<IKeyedEnumViewModelAttribute>
    {
        /// <summary>
        /// Shared combo box style, looked up once per type from the panel resources.
        /// </summary>
        private static readonly Style _settingsPanelComboBoxStyle = (Style)InstrumentPanelsResources.Instance["SettingsPanelComboBoxStyle"];

        /// <summary>
        /// Gets the read-only <see cref="FrameworkElement"/> for the UI that partially determine the settings panel view.
        /// </summary>
        /// <param name="keyedEnumViewModelAttribute">The <see cref="IKeyedEnumViewModelAttribute"/>.</param>
        /// <param name="forTierTwo">A value indicating whether the contained value editor control is intended for a tier two settings panel.</param>
        /// <returns>The read-only <see cref="FrameworkElement"/>.</returns>
        protected override FrameworkElement GetReadOnlyControlForSettingsPanel(IKeyedEnumViewModelAttribute keyedEnumViewModelAttribute, bool forTierTwo)
        {
            // The read-only view shows the display string of the current choice.
            return InstrumentPanelsViewContentConverter.CreateReadonlyControlForSettingsPanel(keyedEnumViewModelAttribute, forTierTwo, nameof(keyedEnumViewModelAttribute.DisplayString));
        }

        /// <summary>
        /// Gets the read-write <see cref="FrameworkElement"/> for the UI that partially determine the content of the settings panel.
        /// </summary>
        /// <param name="keyedEnumViewModelAttribute">The <see cref="IKeyedEnumViewModelAttribute"/>.</param>
        /// <param name="forTierTwo">A value indicating whether the contained value editor control is intended for a tier two settings panel.</param>
        /// <returns>The read-write <see cref="FrameworkElement"/>.</returns>
        protected override FrameworkElement GetReadWriteControlForSettingsPanel(IKeyedEnumViewModelAttribute keyedEnumViewModelAttribute, bool forTierTwo)
        {
            var comboBox = new ShellComboBox()
            {
                Style = _settingsPanelComboBoxStyle,
                SelectedValuePath = nameof(Utilities.ValueData<object>.Value)
            };
            // Padding is applied after the initializer, so it overrides any padding set by the
            // style.
            comboBox.Padding = (Thickness)InstrumentPanelsResources.Instance["SettingsPanelComboBoxPadding"];

            InstrumentPanelsViewContentConverter.SetDataContextAndCommonBindings(keyedEnumViewModelAttribute, comboBox, nameof(keyedEnumViewModelAttribute.DisplayString));
            // The supported keyed values are converted into choice items whose Value member
            // matches the SelectedValuePath set above.
            BindingUtility.SetBinding(comboBox, Converters.ComboBoxExtensions.ItemsSourceProperty, nameof(keyedEnumViewModelAttribute.SupportedKeyedValuesAndInformation), BindingMode.OneWay, new SupportedKeyedValuesAndInformationToCommandParameterChoiceConverter());
            // Two-way on the key string, so picking an item writes its key back to the attribute.
            BindingUtility.SetBinding(comboBox, Selector.SelectedValueProperty, nameof(keyedEnumViewModelAttribute.CurrentValueKeyString), BindingMode.TwoWay);

            return InstrumentPanelsViewContentConverter.CreateFrameworkElementForControl(keyedEnumViewModelAttribute, comboBox, forTierTwo);
        }
    }
}
