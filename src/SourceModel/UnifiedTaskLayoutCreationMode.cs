namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// How the layout of a new unified task is made.
    /// </summary>
    public enum UnifiedTaskLayoutCreationMode
    {
        /// <summary>
        /// From the devices found (the selected ones, when there is a selection), local and real hardware first.
        /// </summary>
        Auto,

        /// <summary>
        /// From the device named first in the selection when it is the only one of that name supporting the
        /// selected instrument; otherwise from the devices as in <see cref="Auto"/>, without preferring local ones.
        /// </summary>
        Explicit,

        /// <summary>
        /// From the devices that can be debugged, with only the SFP types that have such devices.
        /// </summary>
        Debug,

        /// <summary>
        /// The layout the user made in the instrument picker.
        /// </summary>
        Picker,

        /// <summary>
        /// The layout given on the command line.
        /// </summary>
        CommandLine
    }
}
