using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.SourceModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Provides value editor content for <see cref="IIntegerViewModelAttribute"/>.
    /// </summary>
    public sealed class IntegerViewModelAttributeContentFactory : BaseModelAttributeContentFactory<IIntegerViewModelAttribute>
    {
        /// <summary>
        /// Resolved once per type from the shared resource dictionary, so every numeric editor
        /// built by this factory uses the same style instance.
        /// </summary>
        private static readonly Style _settingsPanelNumericTextBoxInt64ControlStyle = (Style)InstrumentPanelsResources.Instance["SettingsPanelNumericTextBoxInt64ControlStyle"];

        /// <summary>
        /// Gets the read-only <see cref="FrameworkElement"/> for the UI that partially determine the settings panel view.
        /// </summary>
        /// <param name="integerViewModelAttribute">The <see cref="IIntegerViewModelAttribute"/>.</param>
        /// <param name="forTierTwo">A value indicating whether the contained value editor control is intended for a tier two settings panel.</param>
        /// <returns>The read-only <see cref="FrameworkElement"/>.</returns>
        protected override FrameworkElement GetReadOnlyControlForSettingsPanel(IIntegerViewModelAttribute integerViewModelAttribute, bool forTierTwo)
        {
            // The read-only view shows the formatted value with its units rather than the raw
            // number.
            return InstrumentPanelsViewContentConverter.CreateReadonlyControlForSettingsPanel(integerViewModelAttribute, forTierTwo, nameof(integerViewModelAttribute.FormattedValueWithUnits));
        }

        /// <summary>
        /// Gets the read-write <see cref="FrameworkElement"/> for the UI that partially determine the content of the settings panel.
        /// </summary>
        /// <param name="integerViewModelAttribute">The <see cref="IIntegerViewModelAttribute"/>.</param>
        /// <param name="forTierTwo">A value indicating whether the contained value editor control is intended for a tier two settings panel.</param>
        /// <returns>The read-write <see cref="FrameworkElement"/>.</returns>
        protected override FrameworkElement GetReadWriteControlForSettingsPanel(IIntegerViewModelAttribute integerViewModelAttribute, bool forTierTwo)
        {
            var numericTextBox = new NumericTextBoxInt64() { Style = _settingsPanelNumericTextBoxInt64ControlStyle };
            // Arrow keys, increment buttons and typed text are all enabled, so the value can
            // change by any of the three routes.
            numericTextBox.InteractionMode = NumericTextBoxInteractionModes.ArrowKeys | NumericTextBoxInteractionModes.ButtonClicks | NumericTextBoxInteractionModes.TextInput;
            // The attribute's formatter is cast through object so it can be handed to the control
            // as its own ValueFormatter type.
            numericTextBox.ValueFormatter = (ValueFormatter)(object)integerViewModelAttribute.ValueFormatter;

            // The common bindings come first because they set the data context that the relative
            // property paths below resolve against.
            InstrumentPanelsViewContentConverter.SetDataContextAndCommonBindings(integerViewModelAttribute, numericTextBox, nameof(integerViewModelAttribute.FormattedValueWithUnits));
            numericTextBox.SetBinding(NumericUnitDescription.AnnotationProperty, nameof(integerViewModelAttribute.FormattedUnits));
            // Only the value is two-way, so edits in the box flow back to the attribute.
            BindingUtility.SetBinding(numericTextBox, NumericTextBoxInt64.ValueProperty, nameof(integerViewModelAttribute.CurrentValue), BindingMode.TwoWay);
            // Minimum, maximum and interval are one-way. The attribute owns the range and the
            // control only follows it.
            BindingUtility.SetBinding(numericTextBox, NumericTextBoxInt64.MinimumProperty, nameof(integerViewModelAttribute.Minimum), BindingMode.OneWay);
            BindingUtility.SetBinding(numericTextBox, NumericTextBoxInt64.MaximumProperty, nameof(integerViewModelAttribute.Maximum), BindingMode.OneWay);
            BindingUtility.SetBinding(numericTextBox, NumericTextBoxInt64.IntervalProperty, nameof(integerViewModelAttribute.Interval), BindingMode.OneWay);

            // The configured box is wrapped by the shared converter so that tier-one and tier-two
            // panels get their common framing.
            return InstrumentPanelsViewContentConverter.CreateFrameworkElementForControl(integerViewModelAttribute, numericTextBox, forTierTwo);
        }
    }
}
