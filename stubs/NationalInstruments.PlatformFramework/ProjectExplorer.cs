// Stands in for the host shell's project explorer (NationalInstruments.ProjectExplorer.Design): the view model of a
// project item, which opens the item's document for editing through the document manager and flashes to draw the eye;
// a file shown in its folder.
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

        /// <summary>How many times the item was flashed to draw the eye.</summary>
        public int HighlightCount { get; private set; }

        public void FlashHighlight() => HighlightCount++;
    }

    public static class ProjectExplorerViewModelUtilities
    {
        public static ProjectItemViewModel GetProjectItemViewModel(Envoy envoy, DocumentEditSite editSite) => new ProjectItemViewModel(envoy, editSite);

        /// <summary>The files shown in their folder, in order (the stand-in shell opens no window).</summary>
        public static System.Collections.Generic.IList<string> FilesShownInFolder { get; } = new System.Collections.Generic.List<string>();

        public static void OpenFolderAndSelectFile(string filePath) => FilesShownInFolder.Add(filePath);
    }
}
