using System;
using System.Collections.Generic;
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Handles the change of the names of all 12 instruments to use a renamed dynamic properties identifier. The local ("MIP","SME") that are referenced by
    /// the unified task json need to change as well. Because this spans two different namespaces, a XMLMutation (ie. IXmlMutation) was used instead of a
    /// BaseConfigurationJsonMutation. This is the first breaking change to the unified task configuration file, and will not apply to any existing task.
    /// If forward and backward mutations are done, because the namespace this mutation is contained within
    /// spans multiple features, any JSON configuration folders with the valid namespace mutation version will always be considered "outside of date" in the 'local install'
    /// before a "write" is done of this file to reset the state.
    /// </summary>
    /// <remarks>
    /// Each IXmlMutation should produce idempotent results if executed more than once. Mutations that are not idempotent require special handling.
    /// </remarks>
    [Obsolete]
    internal sealed class MeasurementPanelNamespaceMutation : IXmlMutation
    {
        private static readonly Version _preBreakVersion = VersionExtensions.Parse("1.0.0d0");
        private static readonly Version _postBreakVersion = VersionExtensions.Parse("1.0.0d1");
        private static readonly DateTime _date = new DateTime(2016, 10, 12);

        /// <summary>
        /// Keys must not appear as values of another entry, so repeated runs give the same result.
        /// </summary>
        private static readonly Dictionary<string, string> _measurementPanelNamespaceRenames = new Dictionary<string, string>()
        {
            { "NationalInstruments.InstrumentFramework.Sensor", "NationalInstruments.InstrumentFramework.AnalogInput" },
            { "NationalInstruments.InstrumentFramework.StaticAo", "NationalInstruments.InstrumentFramework.AnalogOutput" },
            { "NationalInstruments.InstrumentFramework.Fgen", "NationalInstruments.InstrumentFramework.AnalogOutput" },
            { "NationalInstruments.InstrumentFramework.EventCounter", "NationalInstruments.InstrumentFramework.CounterInput" },
            { "NationalInstruments.InstrumentFramework.FrequencyCounter", "NationalInstruments.InstrumentFramework.CounterInput" },
            { "NationalInstruments.InstrumentFramework.PulseGenerator", "NationalInstruments.InstrumentFramework.CounterOutput" },
            { "NationalInstruments.InstrumentFramework.DigitalReader", "NationalInstruments.InstrumentFramework.DigitalInput" },
            { "NationalInstruments.InstrumentFramework.DigitalWriter", "NationalInstruments.InstrumentFramework.DigitalOutput" }
        };

        /// <inheritdoc/>
        public MutationAttributes Attributes
        {
            get
            {
                return MutationAttributes.Breaking;
            }
        }

        /// <inheritdoc/>
        public Version Version
        {
            get
            {
                return _preBreakVersion;
            }
        }

        /// <inheritdoc/>
        public DateTime DateAdded
        {
            get
            {
                return _date;
            }
        }

        /// <inheritdoc/>
        public bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            // This mutation adds no namespaces, so the out value is always null.
            addedNamespaces = null;
            // Every occurrence of an old namespace value anywhere in the document is replaced.
            // Several old names map to one new name, so the rename cannot be undone, which is why
            // backward mutation is unsupported.
            return MutationUtility.ReplaceAllValueOccurences(ref rootElement, _measurementPanelNamespaceRenames);
        }

        /// <inheritdoc/>
        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            // Downgrading past this mutation is not possible; callers get NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
