/*
 * Walks a task layout from sections to columns to containers and, for each container, adds an
 * embedded definition reference under the unified task envoy, then lets each picker's panel
 * initializer set up the new panel. Create handles a whole layout, while CreateContainer can also
 * be called on its own and returns the envoy it added. The container's Identifier is overwritten
 * with the generated envoy name, so the layout and the envoy stay linked by that name.
 */
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    internal static class PanelEnvoyCreator
    {
        public static void Create(UnifiedTaskLayoutInformation layoutInformation, Envoy unifiedTaskEnvoy)
        {
            layoutInformation.Sections.ForEach(section => CreateSection(section, unifiedTaskEnvoy));
        }

        private static void CreateSection(SectionLayoutInformation layoutInformation, Envoy unifiedTaskEnvoy)
        {
            layoutInformation.Columns.ForEach(column => CreateColumn(column, unifiedTaskEnvoy));
        }

        private static void CreateColumn(ColumnLayoutInformation layoutInformation, Envoy unifiedTaskEnvoy)
        {
            layoutInformation.Containers.ForEach(container => CreateContainer(container, unifiedTaskEnvoy));
        }

        /// <summary>
        /// With an empty PickerLayoutInformations the envoy is still added, named and returned, and
        /// no initializer is called.
        /// </summary>
        public static Envoy CreateContainer(ContainerLayoutInformation layoutInformation, Envoy unifiedTaskEnvoy)
        {
            // Create a referenced envoy of the panel type
            var panelEnvoy = BaseUnifiedTaskDocumentType.AddEmbeddedDefinitionReference(unifiedTaskEnvoy, layoutInformation.ModelDefinitionType);

            // updates the identifier for the container layoutInformation to the name we generated for
            layoutInformation.Identifier = panelEnvoy.Name.Last;

            // Tell the panels to initialize stuff
            foreach (var pickerLayoutInformation in layoutInformation.PickerLayoutInformations)
            {
                // Every picker gets the same reference definition and panel presentation and
                // differs only in its own PanelConfiguration.
                var info = new Document.Plugins.PanelInitializationInfo(panelEnvoy.ReferenceDefinition, layoutInformation.PanelPresentation, pickerLayoutInformation.PanelConfiguration);
                pickerLayoutInformation.PanelInitializer.InitializeNewPanel(info);
            }

            return panelEnvoy;
        }
    }
}
