/*
 * Supplies the referenced file service for pin map envoys: the factory is bound to the pin map
 * definition element and creates a private service that hands storage to
 * PinMapReferencedFileStorageHelper. Saving to a stream writes the default empty pin map, not any
 * loaded PinMap, and is meant only for new, unsaved pin maps. The service also reports that it
 * takes no part in project-wide source file lifetime management.
 */
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Semiconductor.Specifications;
using NationalInstruments.SourceModel.Envoys;
using System.IO;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    [ExportEnvoyServiceFactory(typeof(IReferencedFileService))]
    [BindsToModelDefinitionType(PinMapDefinition.ElementName, PinMapNamespaceSchema.ParsableNamespaceName)]
    [ProvidedInterface(typeof(ISourceFileLifetimeManagement))]
    internal sealed class PinMapReferencedFileServiceFactory : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            return new PinMapReferencedFileService();
        }

        private sealed class PinMapReferencedFileService : ReferencedFileService, ISourceFileLifetimeManagement
        {
            public override Stream SaveReferencedFileToStream()
            {
                Log.Assert(0, AssociatedEnvoy.IsNewAndUnsaved && PinMap == null, "Saving to stream should only be called on new/unsaved pin maps");

                // The holder disposes the stream if writing throws; Release then hands the
                // still-open stream to the caller, which works because the writer leaves the
                // stream open.
                using (DisposableHolder<MemoryStream> memoryStreamHolder = DisposableHolder.Create<MemoryStream>())
                {
                    PinMapReferencedFileStorageHelper.SaveEmptyPinMapToStream(memoryStreamHolder.Value);

                    return memoryStreamHolder.Release();
                }
            }

            /// <summary>
            /// Allows remote code to have some control over when the various
            /// plugins for a project are initialized and deinitialized.
            /// </summary>
            public bool ParticipatesInProjectWideSourceFileLifetimeManagement { get { return false; } }

            protected override DefaultReferencedFileStorageHelper CreateFileStorageHelper()
            {
                return new PinMapReferencedFileStorageHelper(AssociatedEnvoy);
            }

            private PinMapReferencedFileStorageHelper PinMapReferencedFileStorageHelper
            {
                // The cast holds because CreateFileStorageHelper only builds this helper type.
                get { return (PinMapReferencedFileStorageHelper)FileStorageHelper; }
            }

            private PinMap PinMap
            {
                get { return ((PinMapDefinition)AssociatedEnvoy.ReferenceDefinition).PinMap; }
            }
        }
    }


}
