using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.Plugins;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <remarks>
    /// This class is used to create the layout of the Picker
    /// consisting of containers like panels, sections.
    /// </remarks>
    internal sealed class PickerLayoutBuilder : LayoutBuilder
    {
        #region Constants/Statics

        /// <summary>
        /// This value is returned as SmallPanelWidth, which limits the page-level layout size.
        /// </summary>
        private const int SmallPanelsViewWidth = 200;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PickerLayoutBuilder"/> class.
        /// </summary>
        internal PickerLayoutBuilder(IContainerLayoutSource containerLayoutSource)
        {
            _containerLayoutSource = containerLayoutSource;
        }

        #endregion

        #region LayoutBuilder

        /// <summary>
        /// Gets a value to limit the page level layout size.
        /// </summary>
        protected override double SmallPanelWidth => SmallPanelsViewWidth;

        /// <summary>
        /// Gets the container layout source.
        /// </summary>
        protected override IContainerLayoutSource ContainerLayoutSource => _containerLayoutSource;

        /// <summary>
        /// Zero means large sections have no minimum width in the picker.
        /// </summary>
        protected override double LargeSectionMinWidth => 0;

        /// <inheritdoc/>
        protected override bool CanAddHorizontalContainerSplitter(
            int containerIndex)
        {
            // Picker containers never get a horizontal splitter, whatever the index.
            return false;
        }

        /// <summary>
        /// The visual and the presentation are ignored here. Every row gets a minimum height of
        /// zero.
        /// </summary>
        protected override void ApplyRowMinHeightBasedOnVisual(RowDefinition rowdefinition, FrameworkElement? visualElement, PanelPresentation presentation)
        {
            // Picker has a custom panel visual for board drivers with a very small height,
            // so we need to avoid rows being taller than their content
            rowdefinition.MinHeight = 0;
        }

        #endregion

        #region Private Fields

        private readonly IContainerLayoutSource _containerLayoutSource;

        #endregion
    }
}
