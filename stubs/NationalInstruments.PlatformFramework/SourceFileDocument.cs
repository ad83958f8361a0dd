// Stands in for the host shell's source file documents (NationalInstruments.Shell): the document of a source file
// (it edits the envoy's definition), the document open to edit an envoy and the envoy's file name;
// (NationalInstruments.ProjectExplorer) the project item service that says whether an item may be renamed and to
// what name, by default any name the file system allows, and the kind of service that gives an item's context menu.
using System.IO;
using System.Linq;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Shell
{
    /// <summary>A document that edits the definition of its envoy's source file.</summary>
    public abstract class SourceFileDocument : Document
    {
        protected SourceFileDocument()
            : base(null)
        {
        }

        protected SourceFileDocument(Envoy envoy)
            : base(envoy)
        {
        }

        public Definition Definition => Envoy?.ReferenceDefinition;
    }

    public static class EnvoyDocumentExtensions
    {
        /// <summary>The document the shell has open to edit the envoy; null when it has none.</summary>
        public static Document EditDocument(this Envoy envoy) =>
            envoy.Host?.GetSharedExportedValue<IDocumentManager>()?.EditedDocuments.FirstOrDefault(document => document.Envoy == envoy);

        /// <summary>The name of the envoy's file.</summary>
        public static string FileName(this Envoy envoy) => envoy.Name.Last;
    }
}

namespace NationalInstruments.ProjectExplorer
{
    public interface IProjectItemInfo
    {
        bool CanRename { get; }

        bool ValidateName(string name);
    }

    /// <summary>A project item service that gives the item's context menu its entries.</summary>
    public interface IProjectItemProvideContextMenuItems
    {
    }

    public class ProjectItemInfoSourceFileReferenceDefaultService : EnvoyService, IProjectItemInfo
    {
        public virtual bool CanRename => true;

        public virtual bool ValidateName(string name) => !string.IsNullOrEmpty(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
    }
}
