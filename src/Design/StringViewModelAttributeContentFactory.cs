using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls;
using NationalInstruments.InstrumentFramework.Controls;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Provides settings panel content for view models whose values are backed by IString model attributes.
    /// </summary>
    public sealed class
        StringViewModelAttributeContentFactory : BaseModelAttributeContentFactory<
            IStringViewModelAttribute>
    {
        /// <summary>
        /// Looked up once per type from the shared panel resources, so every read/write string
        /// control shares this one style instance.
        /// </summary>
        private static readonly Style _settingsPanelStringControlStyle =
            (Style)InstrumentPanelsResources.Instance["SettingsPanelStringControlStyle"];

        /// <summary>
        /// Overrides the base method for Hardware Settings panels for Tier 2 views.
        /// Gets the readonly control for a view model that the Hardware Settings panel will contain.
        /// </summary>
        /// <param name="stringViewModelAttribute">The view model for the String type attribute that this readonly control
        /// will display the value for.</param>
        /// <param name="forTierTwo">IsForTierTwo</param>
        /// <returns>The readonly control.</returns>
        protected override FrameworkElement GetReadOnlyControlForSettingsPanel(IStringViewModelAttribute stringViewModelAttribute,
            bool forTierTwo)
        {
            // The read-only control binds to the same "CurrentValue" path as the editable one, so
            // both show the same attribute value.
            return InstrumentPanelsViewContentConverter.CreateReadonlyControlForSettingsPanel(stringViewModelAttribute,
                forTierTwo, "CurrentValue");
        }

        /// <summary>
        /// Overrides the base method for Hardware Settings panels for Tier 2 views.
        /// Gets the read/write control for a view model that the Hardware Settings panel will contain.
        /// </summary>
        /// <param name="stringViewModelAttribute">The view model for the String type attribute that this read/write control
        /// will display the value for.</param>
        /// <param name="forTierTwo">IsForTierTwo</param>
        /// <returns>The read/write control.</returns>
        protected override FrameworkElement GetReadWriteControlForSettingsPanel(IStringViewModelAttribute stringViewModelAttribute,
            bool forTierTwo)
        {
            var stringControl = new StringControl {Style = _settingsPanelStringControlStyle};
            // Common bindings are set before Text so the data context exists when the Text binding
            // resolves against it.
            InstrumentPanelsViewContentConverter.SetDataContextAndCommonBindings(stringViewModelAttribute, stringControl,
                "CurrentValue");
            // Binds the text box text two-way to CurrentValue, so edits in the field write back to
            // the view model attribute.
            stringControl.SetBinding(TextBox.TextProperty, "CurrentValue");

            // Attach an appropriate label and set up enable/disable visual state switching for the control.
            return InstrumentPanelsViewContentConverter.CreateFrameworkElementForControl(stringViewModelAttribute, stringControl,
                forTierTwo);
        }
    }
}
