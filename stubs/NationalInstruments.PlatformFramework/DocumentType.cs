// Stands in for the host shell's document and file types (NationalInstruments.Shell): the export of a document type
// with its file type (the model definition type and file extension are what this host reads, as metadata; the
// shell's naming, menu, image and ordering options are taken as given), and the document type of files that embed
// envoys: it makes a new file's envoy with a new definition, as a new project item is made, and creates the document
// that edits an envoy.
using System;
using System.ComponentModel.Composition;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Shell
{
    /// <summary>Whether users may add a document of the type (the plug-in gives the default).</summary>
    public enum UserAddableState
    {
    }

    /// <summary>How ready the type's code is (the plug-in gives the default).</summary>
    public enum CodeReadiness
    {
    }

    public interface IDocumentType
    {
        Document CreateDocument(Envoy envoy);
    }

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ExportDocumentAndFileTypeAttribute : ExportAttribute
    {
        public ExportDocumentAndFileTypeAttribute(
            string modelDefinitionType,
            Type nameResourceType,
            string nameResourceKey,
            Type fileNameResourceType,
            string fileNameResourceKey,
            Type fileExtensionNameResourceType,
            string fileExtensionNameResourceKey,
            string menuNameResourceKey,
            string fileExtension,
            params object[] shellOptions)
            : base(typeof(IDocumentType))
        {
            ModelDefinitionType = modelDefinitionType;
            FileExtension = fileExtension;
        }

        public string ModelDefinitionType { get; }

        public string FileExtension { get; }
    }

    public abstract partial class EnvoyManagerDocumentType : IDocumentType
    {
        [Import]
        public ICompositionHost Host { get; set; }

        public Document CreateDocument(Envoy envoy) => CreateDocumentCore(envoy);

        /// <summary>Makes the envoy of a new file under <paramref name="parent"/>, named and typed as the create info says.</summary>
        public ILockedSourceFile AddNewEnvoy(Element parent, EnvoyCreateInfo createInfo) => AddNewEnvoyCore(parent, createInfo);

        protected virtual Document CreateDocumentCore(Envoy envoy) => new Document(envoy);

        protected virtual ILockedSourceFile AddNewEnvoyCore(Element parent, EnvoyCreateInfo createInfo)
        {
            var envoy = new Envoy(Host, new QualifiedName(createInfo.Name), createInfo.ModelDefinitionType) { IsNewAndUnsaved = true };
            envoy.CreateNewDefinition();
            return new LockedSourceFile(envoy);
        }

        private sealed class LockedSourceFile : ILockedSourceFile
        {
            public LockedSourceFile(Envoy envoy)
            {
                Envoy = envoy;
            }

            public Envoy Envoy { get; }

            /// <summary>The stand-in host never unloads a definition, so there is nothing to release.</summary>
            public void Dispose()
            {
            }
        }
    }
}
