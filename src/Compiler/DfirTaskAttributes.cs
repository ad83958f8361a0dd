using NationalInstruments.Dfir;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    /// <summary>
    /// Task information stored as a named attribute on a DFIR root.
    /// </summary>
    internal struct DfirTaskAttributes
    {
        /// <summary>
        /// A single shared descriptor, so every get and set targets the same named attribute on a
        /// root.
        /// </summary>
        private static readonly AttributeDescriptor AttributeDescriptor = new AttributeDescriptor("TaskAttributes", true);

        public readonly string TaskName;
        public readonly string TaskConfiguration;
        public readonly string DriverName;
        public readonly string InstrumentName;

        /// <summary>
        /// Initializes a new instance of the <see cref="DfirTaskAttributes"/> struct.
        /// </summary>
        /// <param name="taskName">Name of the task.</param>
        /// <param name="taskConfiguration">The task configuration.</param>
        /// <param name="driverName">Name of the driver.</param>
        /// <param name="instrumentName">Name of the instrument.</param>
        public DfirTaskAttributes(string taskName, string taskConfiguration, string driverName, string instrumentName)
        {
            TaskName = taskName;
            TaskConfiguration = taskConfiguration;
            DriverName = driverName;
            InstrumentName = instrumentName;
        }

        /// <summary>
        /// Gets the task attributes stored on the DFIR root.
        /// </summary>
        /// <param name="dfirRoot">The DFIR root.</param>
        /// <returns>The stored task attributes.</returns>
        public static DfirTaskAttributes GetTaskAttributes(DfirRoot dfirRoot)
        {
            // Creates the token if absent; a root never set returns the default struct with all
            // fields null.
            var attributeToken = dfirRoot.GetOrCreateNamedAttributeToken<DfirTaskAttributes>(AttributeDescriptor);
            return dfirRoot.GetAttribute(attributeToken);
        }

        /// <summary>
        /// Stores the task attributes on the DFIR root.
        /// </summary>
        /// <param name="dfirRoot">The DFIR root.</param>
        /// <param name="taskAttributes">The task attributes.</param>
        public static void SetTaskAttributes(DfirRoot dfirRoot, DfirTaskAttributes taskAttributes)
        {
            // Uses the same descriptor as the getter so a later get returns this value.
            var attributeToken = dfirRoot.GetOrCreateNamedAttributeToken<DfirTaskAttributes>(AttributeDescriptor);
            dfirRoot.SetAttribute(attributeToken, taskAttributes);
        }
    }
}
