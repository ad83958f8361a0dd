/*
 * Provides the default project item service for UnifiedTask envoys, also advertising context menu
 * support.
 */
using System.ComponentModel.Composition;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document
{
    /// <summary>
    /// This class is used to export the default ProjectItemInfo for the UnifiedTask.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(IProjectItemInfo))]
    [ProvidedInterface(typeof(IProjectItemProvideContextMenuItems))]
    [BindsToModelDefinitionType("NationalInstruments.InstrumentFramework.Document.SourceModel.UnifiedTask")]
    public class BaseUnifiedTaskProjectItemInfoFactory : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            // A new default source-file-reference service is returned on each call.
            return new ProjectItemInfoSourceFileReferenceDefaultService();
        }
    }
}
