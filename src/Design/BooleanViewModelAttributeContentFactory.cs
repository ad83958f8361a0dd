using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using NationalInstruments.InstrumentFramework.Controls;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Provides settings panel content for view models whose values are backed by boolean model attributes.
    /// </summary>
    public sealed class BooleanViewModelAttributeContentFactory : BaseModelAttributeContentFactory<IBooleanViewModelAttribute>
    {
        /// <summary>
        /// Gets the read/write control: a check box bound two-way to the attribute's value.
        /// </summary>
        protected override FrameworkElement GetReadWriteControlForSettingsPanel(IBooleanViewModelAttribute booleanViewModelAttribute, bool forTierTwo)
        {
            var checkBox = new CheckBox();
            InstrumentPanelsViewContentConverter.SetDataContextAndCommonBindings(booleanViewModelAttribute, checkBox, "CurrentValue");
            BindingUtility.SetBinding(checkBox, ToggleButton.IsCheckedProperty, "CurrentValue", BindingMode.TwoWay);
            return InstrumentPanelsViewContentConverter.CreateFrameworkElementForControl(booleanViewModelAttribute, checkBox, forTierTwo);
        }
    }
}
