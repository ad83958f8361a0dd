/*
 * Immutable bundle of a layout creation mode, selected device names and layout information, set
 * once in the constructor and exposed read-only.
 */
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    internal sealed class UnifiedEnvoyCreateOptions
    {
        public UnifiedEnvoyCreateOptions(UnifiedTaskLayoutCreationMode layoutCreationMode,
                                         IEnumerable<string> selectedDeviceNames,
                                         UnifiedTaskLayoutInformation layoutInformation)
        {
            LayoutCreationMode = layoutCreationMode;
            // The sequence is stored as given, not copied, so a lazy sequence is enumerated again
            // each time it is read.
            SelectedDeviceNames = selectedDeviceNames;
            LayoutInformation = layoutInformation;
        }

        public UnifiedTaskLayoutCreationMode LayoutCreationMode { get; }

        public IEnumerable<string> SelectedDeviceNames { get; }

        public UnifiedTaskLayoutInformation LayoutInformation { get; }
    }
}
