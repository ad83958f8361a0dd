// Stands in for the host shell's project explorer (NationalInstruments.ProjectExplorer.Design): the view model of a
// project item, which opens the item's document for editing through the document manager.
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.ProjectExplorer.Design
{
    public class ProjectItemViewModel
    {
        public ProjectItemViewModel(Envoy envoy, DocumentEditSite editSite)
        {
            Envoy = envoy;
            EditSite = editSite;
        }

        public Envoy Envoy { get; }

        public DocumentEditSite EditSite { get; }

        public void EditDocument(EditDocumentInfo info)
        {
            var documentManager = Envoy.Host.GetSharedExportedValue<IDocumentManager>();
            documentManager.EditDocument(documentManager.BindDocument(Envoy), info == EditDocumentInfo.UserRequested);
        }
    }

    public static class ProjectExplorerViewModelUtilities
    {
        public static ProjectItemViewModel GetProjectItemViewModel(Envoy envoy, DocumentEditSite editSite) => new ProjectItemViewModel(envoy, editSite);
    }
}
