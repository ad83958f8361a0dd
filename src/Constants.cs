using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Document
{
    /// <summary>
    /// Constants of the plug-in.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Constants of creating new unified tasks.
        /// </summary>
        public static class InstrumentCreation
        {
            /// <summary>
            /// No devices were selected: the instrument framework's own instance, which the layout factory tells apart
            /// by reference from a selection that happens to be empty.
            /// </summary>
            public static readonly IEnumerable<string> NoSelectedDevices = InstrumentFramework.Constants.InstrumentCreation.NoSelectedDevices;
        }
    }
}
