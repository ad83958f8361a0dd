/*
 * Supplies the IInitializeEnvoy service for UnifiedTask definitions through a private nested
 * service. InitializeItem always returns the UnifiedTask binding keyword, whatever lists are
 * passed in. FinalizeInitialization gives newly created definitions empty layout and pin-aware
 * JSON, so loaded definitions keep the values they were saved with.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document
{
    /// <summary>
    /// This factory is used to create the <see cref="UnifiedTaskInitializeEnvoy"/>
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(NationalInstruments.SourceModel.Envoys.IInitializeEnvoy))]
    [BindsToModelDefinitionType("NationalInstruments.InstrumentFramework.Document.SourceModel.UnifiedTask")]
    public class BaseUnifiedTaskInitializeEnvoyFactory : EnvoyServiceFactory
    {
        /// <inheritdoc/>
        protected override EnvoyService CreateService()
        {
            // Each call returns a new service instance; it holds no state of its own.
            return new UnifiedTaskInitializeEnvoy();
        }

        /// <summary>
        /// Initializes new unified task definitions with empty layout and pin aware information.
        /// </summary>
        private sealed class UnifiedTaskInitializeEnvoy : EnvoyService, IInitializeEnvoy
        {
            /// <inheritdoc/>
            BindingKeyword IInitializeEnvoy.InitializeItem(Envoy envoy, IList<BindingKeyword> addKeywords, IList<BindingKeyword> removeKeywords, bool newDefinition)
            {
                // The keyword lists and the new-definition flag are ignored.
                return (BindingKeyword)"NationalInstruments.InstrumentFramework.Document.SourceModel.UnifiedTask";
            }

            /// <inheritdoc/>
            void IInitializeEnvoy.FinalizeInitialization(Envoy envoy, bool newDefinition)
            {
                // Existing definitions skip this block, so their saved layout and pin-aware
                // strings are not overwritten.
                if (newDefinition)
                {
                    var unifiedTask = (UnifiedTask)envoy.ReferenceDefinition;
                    unifiedTask.LayoutInformation = BaseLexicon.EmptyJsonString;
                    unifiedTask.PinAwareInformation = UnifiedTaskPinAwareInformation.Empty.JsonString;
                }
            }
        }
    }
}
