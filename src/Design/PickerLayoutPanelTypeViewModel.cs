namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// The ViewModel that is associated with a type filter
    /// that can be chosen from the dropdown in Pickers.
    /// </summary>
    public sealed class PickerLayoutPanelTypeViewModel : BaseViewModel
    {
        #region Static

        /// <summary>
        /// Constant value for the "Show all discovered panels" filter priority group.
        /// </summary>
        public const int ShowAllDiscoveredPanelsPriorityGroup = 0;

        /// <summary>
        /// Constant value for the DeviceLayoutInformation filter priority group.
        /// </summary>
        public const int DeviceLayoutInformationPriorityGroup = 1;

        /// <summary>
        /// Constant value for the PickerLayoutInformation filter priority group.
        /// </summary>
        public const int PickerLayoutInformationPriorityGroup = 2;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PickerLayoutPanelTypeViewModel"/> class: the filter that shows all
        /// discovered panels.
        /// </summary>
        public PickerLayoutPanelTypeViewModel()
            : this(Resources.Strings.ShowAllDiscoveredPanels, ShowAllDiscoveredPanelsPriorityGroup)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PickerLayoutPanelTypeViewModel"/> class with the given name, number,
        /// and indentation group.
        /// </summary>
        /// <param name="name">The name of the panel type</param>
        /// <param name="priorityGroup">The filter instance's priority group constant</param>
        /// <param name="indentationGroup">The filter item's indentation group number</param>
        public PickerLayoutPanelTypeViewModel(string name, int priorityGroup, int indentationGroup = 0)
        {
            Name = name;
            PriorityGroup = priorityGroup;

            var indentationSpaces = string.Empty;
            // Each indentation level adds five spaces, so group 2 puts ten spaces before the name.
            // Zero or a negative group adds none.
            for (var i = 0; i < indentationGroup; ++i)
            {
                indentationSpaces += "     ";
            }

            DisplayName = indentationSpaces + name;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the panel type name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the name to be displayed next to the checkbox.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Gets the priority group number.
        /// </summary>
        public int PriorityGroup { get; }

        #endregion

        #region Overrides

        /// <inheritdoc />
        public override bool Equals(object? obj)
        {
            if (obj is not PickerLayoutPanelTypeViewModel other)
            {
                return false;
            }

            // DisplayName is compared as well, so the same name at two indentation levels gives
            // two distinct filters. GetHashCode uses the same three fields and must stay in step
            // with this method.
            return PriorityGroup == other.PriorityGroup && Name == other.Name && DisplayName == other.DisplayName;
        }

        /// <inheritdoc />
        public override int GetHashCode() => (PriorityGroup, Name, DisplayName).GetHashCode();

        #endregion
    }
}
