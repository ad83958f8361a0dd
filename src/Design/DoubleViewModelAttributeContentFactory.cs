using System;
using System.Windows;
using System.Windows.Data;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// A factory that creates a visual for a double view model.
    /// </summary>
    public sealed class DoubleViewModelAttributeContentFactory : BaseModelAttributeContentFactory<IDoubleViewModelAttribute>
    {
        /// <summary>
        /// Lazy defers the resource lookup until the first read-write editor is built.
        /// </summary>
        private static readonly Lazy<Style> _settingsPanelNumericTextBoxDoubleStyle = new Lazy<Style>(()=> (Style)InstrumentPanelsResources.Instance["SettingsPanelNumericTextBoxDoubleStyle"]);

        /// <summary>
        /// Gets the control for the given model for the settings panel.
        /// </summary>
        /// <param name="doubleViewModelAttribute">
        /// The model that this factory will get a visual for.  If
        /// the model is not an ViewModelValueRepresentation of the correct type, the factory returns null.
        /// </param>    
        /// <param name="forTierTwo">True if this attribute will be added to the settings panel's tier two bar; else false.</param>
        protected override FrameworkElement GetReadOnlyControlForSettingsPanel(IDoubleViewModelAttribute doubleViewModelAttribute, bool forTierTwo)
        {
            return InstrumentPanelsViewContentConverter.CreateReadonlyControlForSettingsPanel(doubleViewModelAttribute, forTierTwo, nameof(IDoubleViewModelAttribute.FormattedValueWithUnits));
        }

        /// <summary>
        /// Creates the read write control.
        /// </summary>
        /// <param name="doubleViewModelAttribute">The double view model.</param>
        /// <param name="forTierTwo">True if this attribute will be added to the settings panel's tier two bar; else false.</param>
        /// <returns>A control for the ValueRepresentationModel.</returns>
        protected override FrameworkElement GetReadWriteControlForSettingsPanel(IDoubleViewModelAttribute doubleViewModelAttribute, bool forTierTwo)
        {
            // Direct cast: an attribute whose formatter is not a DoubleValueFormatter throws here.
            DoubleValueFormatter formatter = (DoubleValueFormatter) doubleViewModelAttribute.ValueFormatter;

            var doubleTextBox = new NumericTextBoxDoubleWithSelectionRecall
            {
                Style = _settingsPanelNumericTextBoxDoubleStyle.Value,
                InteractionMode = doubleViewModelAttribute.InteractionModes,
                ShouldAdjustSelectionForMetricExponentChange = formatter.FormatMode.HasSignificantDigitsOrOnesPlaceFormatting() 
            };

            // Sets this attribute as the data context, so the path-only bindings below resolve
            // against it.
            InstrumentPanelsViewContentConverter.SetDataContextAndCommonBindings(doubleViewModelAttribute,doubleTextBox,nameof(IDoubleViewModelAttribute.FormattedValueWithUnits));

            // the annotation and supportedSiPrefixes are the only difference between the two modes
            if (formatter.MetricValueFormat == MetricValueFormat.Enabled)
            {
                // With metric formatting the raw unit is shown and the allowed SI prefixes for
                // entry are bound; otherwise the pre-formatted unit text is used.
                doubleTextBox.SetBinding(NumericUnitDescription.AnnotationProperty, nameof(IDoubleViewModelAttribute.RawUnit));
                BindingUtility.SetBinding(doubleTextBox, NumericUnitDescription.SupportedSIPrefixesProperty, nameof(IDoubleViewModelAttribute.SupportedEntryPrefixes), BindingMode.OneWay, new SupportedEntryPrefixesToPrefixStringsConverter());
            }
            else
            {
                doubleTextBox.SetBinding(NumericUnitDescription.AnnotationProperty, nameof(IDoubleViewModelAttribute.FormattedUnits));
            }

            // the value and formatter are the difference between read only mode and read write mode.
            BindingUtility.SetBinding(doubleTextBox, NumericControl<double, double>.ValueProperty, nameof(IDoubleViewModelAttribute.CurrentValue), BindingMode.TwoWay);
            doubleTextBox.ValueFormatter = (ValueFormatter) doubleViewModelAttribute.ValueFormatter;

            // Range limits and step are one-way: the control reads them from the attribute and
            // never writes them back.
            BindingUtility.SetBinding(doubleTextBox, NumericTextBase<double,double>.MinimumProperty, nameof(IRangedViewModelAttribute<double>.Minimum), BindingMode.OneWay);
            BindingUtility.SetBinding(doubleTextBox, NumericTextBase<double,double>.MaximumProperty, nameof(IRangedViewModelAttribute<double>.Maximum), BindingMode.OneWay);
            BindingUtility.SetBinding(doubleTextBox, NumericControl<double, double>.IntervalProperty, nameof(IRangedViewModelAttribute<double>.Interval), BindingMode.OneWay);

            return InstrumentPanelsViewContentConverter.CreateFrameworkElementForControl(doubleViewModelAttribute, doubleTextBox, forTierTwo);
        }
    }
}
