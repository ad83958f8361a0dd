/*
 * Holds static values for a JSON mutation of coercible enum attributes in tasks: the versions just
 * before and after the break, a fixed date, and the attribute names that need updating, here only
 * Trigger Type.
 */
using NationalInstruments.DynamicProperties;
using System;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    internal static class TaskEnumCoercibleAttributeJsonMutation
    {
        public static readonly Version PreBreakVersion = VersionExtensions.Parse("1.0.0d1");
        public static readonly Version PostBreakVersion = VersionExtensions.Parse("1.0.0d2");
        public static readonly DateTime Date = new DateTime(2017, 5, 5);
#pragma warning disable S2386 // Mutable fields should not be "public static"
        public static readonly List<string> CoercibleEnumsNeedingUpdate = new List<string>
#pragma warning restore S2386 // Mutable fields should not be "public static"
        {
            "Trigger Type",
        };
    }
}
