using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Handles legacy JSON changes to EnumCoercibleAttribute from 16.0.0f0 to 17.0.0f0.
    /// </summary>
    [Obsolete]
    internal static class LegacyTaskEnumCoercibleAttributeJsonMutation
    {
        /// <summary>
        /// No mutations apply between these boundaries.
        /// </summary>
        public static readonly Version PreBreakVersion = NationalInstruments.DynamicProperties.VersionExtensions.Parse("1.0.0d1");
        /// <summary>
        /// These versions and this date are passed unchanged to the enum-coercion mutation in the
        /// legacy schema, which decides where it applies.
        /// </summary>
        public static readonly Version PostBreakVersion = NationalInstruments.DynamicProperties.VersionExtensions.Parse("1.0.0d2");
        public static readonly DateTime Date = new DateTime(2016, 11, 3);

        /// <summary>
        /// These properties need to write out a "BaseType/String" instead of "BaseType".
        /// </summary>
        public static readonly List<string> CoercibleEnumsNeedingUpdate = new List<string>()
        {
            // Timing Settings compact view
            "Samples Timing Type",
            // AI compact view
            "IEPE Excitation Source",
            "Coupling",
            "Excitation Source",
            "CJC Source Type",
            "Internal Excitation Value",
            // DI specific to log and graph
            "TestDataType",
        };
    }
}
