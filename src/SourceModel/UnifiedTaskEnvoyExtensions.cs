using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// A set of extensions methods on an <see cref="Envoy"/> representing <see cref="UnifiedTask"/> in the source model.
    /// </summary>
    public static class UnifiedTaskEnvoyExtensions
    {
        /// <summary>
        /// Gets the unified task document serialized as an XML string.
        /// </summary>
        /// <param name="unifiedTaskEnvoy">The unified task document envoy.</param>
        /// <returns>The xml document as a string.</returns>
        public static string GetDocumentAsString(this Envoy unifiedTaskEnvoy)
        {
            var referencedFileService = ReferencedFileServiceHelpers.GetReferencedFileService(unifiedTaskEnvoy);
            // The saved stream is positioned at its end, so it is rewound before reading; without
            // the seek the result would be empty.
            var stream = referencedFileService.SaveReferencedFileToStream();
            stream.Seek(0, SeekOrigin.Begin);
            // Disposing the reader also disposes the stream returned by the file service.
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Gets the definitions embedded into the unified task at the source model level.
        /// </summary>
        /// <typeparam name="T">Type of the expected embedded definitions.</typeparam>
        /// <param name="unifiedTaskEnvoy">The unified task document envoy.</param>
        /// <returns>Embedded definitions of the given type.</returns>
        public static IEnumerable<T> GetEmbeddedDefinitions<T>(this Envoy unifiedTaskEnvoy)
        {
            return unifiedTaskEnvoy
                .GetReferencedEnvoyManager()
                .GetDescendantEnvoys()
                .Select(envoy => envoy.ReferenceDefinition)
                .OfType<T>();
        }

        /// <summary>
        /// Gets the unified task envoy that owns the given task.
        /// </summary>
        /// <param name="task">The definition to get the envoy for.</param>
        /// <returns>The envoy of most immediate embedding unified task in the source model hierarchy.</returns>
        public static Envoy? GetUnifiedTaskEnvoy(this TaskDefinition task) =>
            ((EnvoyManagerFile)task.ReferencingEnvoy.Owner).ReferencingEnvoy;

        /// <summary>
        /// Retrieves the panel presentation mode of container an envoy is placed in.
        /// </summary>
        /// <param name="definition">Definition of the element in one of the containers.</param>
        /// <returns>Panel Presentation mode of the container.</returns>
        public static PanelPresentation GetPanelPresentation(this Definition definition)
        {
            var definitionEnvoy = definition.ReferencingEnvoy;
            // Only elements whose owning envoy holds a UnifiedTask have a layout; anything else
            // reports no presentation.
            var parentUnifiedTask = definitionEnvoy.ElementServices.ReferencingEnvoy.ReferenceDefinition as UnifiedTask;

            if (parentUnifiedTask is null)
            {
                return PanelPresentation.None;
            }

            // Containers are matched by the last segment of the envoy's qualified name, which is
            // the container identifier in the layout.
            var itemLayout = parentUnifiedTask.UnifiedTaskLayoutInformation.ContainersInLayoutInformation.FirstOrDefault(container =>
                container.Identifier == definitionEnvoy.Name.Last);

            // An element with no matching container also reports None rather than failing.
            return itemLayout?.PanelPresentation ?? PanelPresentation.None;
        }
    }
}
