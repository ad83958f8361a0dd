// Stands in for the host shell's document manager (NationalInstruments.Shell.IDocumentManager): it creates projects
// in the directory it was given, running the exported project initializations in priority order (the first
// project also gets the command line the host was started with), adds existing files and creates new ones in the
// active project, binds documents to envoys (each made by the document type of its definition type, if any, and
// initialized to its envoy), keeps the documents opened for editing and makes the editors a document hosts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Shell
{
    public interface IDocumentManager
    {
        Project ActiveProject { get; }

        Task<Project> NewProjectAsync(ProjectCreateInfo createInfo);

        /// <summary>Adds an existing file to the active project; <paramref name="folder"/> empty is the project's root.</summary>
        Task<Envoy> AddDocumentAsync(string filePath, bool editDocument, string folder, StorageType storageType, ITargetScopeService target);

        /// <summary>Creates a new file of the type in the project (the active one when null), named by default when no name is given.</summary>
        Task<Document> CreateNewDocumentAsync(BindingKeyword modelDefinitionType, string fileName = null, Project project = null);

        Document BindDocument(Envoy envoy);

        /// <summary>The name a new file of the document type gets: the type's name and the first number no file of the active project has.</summary>
        string GetDefaultDocumentFileName(string documentType);

        /// <summary>The document bound to the envoy; null when none is.</summary>
        Document GetAlreadyBoundDocument(Envoy envoy);

        void EditDocument(Document document, bool activate);

        /// <summary>An editor of the document, hosted in another document's editor at the edit site.</summary>
        IHostedDocumentEditor CreateHostedEditor(Document document, DocumentEditSite editSite);

        /// <summary>The documents opened for editing.</summary>
        IList<Document> EditedDocuments { get; }
    }

    public sealed class DocumentManager : IDocumentManager, IDocumentTypeManager
    {
        private readonly ICompositionHost host;
        private readonly string projectDirectory;
        private readonly List<Document> documents = new List<Document>();
        private CommandLineArguments commandLine;
        private int projectCount;

        public DocumentManager(ICompositionHost host, string projectDirectory, CommandLineArguments commandLine = null)
        {
            this.host = host;
            this.projectDirectory = projectDirectory;
            this.commandLine = commandLine;
        }

        /// <summary>The definition type of each file extension (".ext").</summary>
        public IDictionary<string, BindingKeyword> FileTypes { get; } = new Dictionary<string, BindingKeyword>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The document type of each definition type; an envoy of another type gets the plain document.</summary>
        public IDictionary<BindingKeyword, IDocumentType> DocumentTypes { get; } = new Dictionary<BindingKeyword, IDocumentType>();

        public Project ActiveProject { get; private set; }

        /// <summary>The documents opened for editing.</summary>
        public IList<Document> EditedDocuments { get; } = new List<Document>();

        public Document ActiveDocument { get; private set; }

        public Task<Project> NewProjectAsync(ProjectCreateInfo createInfo)
        {
            var project = new Project(host, Path.Combine(projectDirectory, $"Untitled Project {++projectCount}"), FileTypes);
            ActiveProject = project;
            var initializations = host.GetSharedExportedValues<IProjectInitialization>()
                .OrderBy(i => i.GetType().GetCustomAttribute<ExportProjectInitializationAttribute>()?.Priority ?? 0).ToList();
            project.ActiveTarget = initializations.Select(i => i.CreateDefaultTarget(project)).FirstOrDefault(t => t != null);
            initializations.ForEach(i => i.InitializeNewProject(project, createInfo));
            if (commandLine != null)
            {
                initializations.ForEach(i => i.InitializeFromCommandLine(project, commandLine));
                commandLine = null;
            }
            return Task.FromResult(project);
        }

        public Task<Envoy> AddDocumentAsync(string filePath, bool editDocument, string folder, StorageType storageType, ITargetScopeService target)
        {
            Envoy envoy;
            using (var transaction = ActiveProject.TransactionManager.BeginTransaction("Add " + Path.GetFileName(filePath)))
            {
                envoy = ActiveProject.AddExistingFile(null, filePath);
                transaction.Commit();
            }
            if (editDocument)
            {
                EditDocument(BindDocument(envoy), true);
            }
            return Task.FromResult(envoy);
        }

        public string GetDefaultDocumentFileName(string documentType)
        {
            var name = documentType.Split('.').Last();
            var extension = FileTypes.FirstOrDefault(f => f.Value == (BindingKeyword)documentType).Key ?? string.Empty;
            return Enumerable.Range(1, int.MaxValue).Select(n => name + n + extension).First(n => ActiveProject.EnvoysInSourceFile.All(e => e.Name.Last != n));
        }

        public Task<Document> CreateNewDocumentAsync(BindingKeyword modelDefinitionType, string fileName = null, Project project = null)
        {
            project = project ?? ActiveProject;
            var directory = Path.GetDirectoryName(project.StoragePath);
            var extension = FileTypes.First(f => f.Value == modelDefinitionType).Key;
            fileName = fileName ?? Enumerable.Range(1, int.MaxValue).Select(n => modelDefinitionType.LocalName + n + extension)
                .First(n => !File.Exists(Path.Combine(directory, n)) && project.EnvoysInSourceFile.All(e => e.Name.Last != n));
            Envoy envoy;
            using (var transaction = project.TransactionManager.BeginTransaction("Create " + fileName))
            {
                envoy = project.AddNewFile(Path.Combine(directory, fileName));
                transaction.Commit();
            }
            return Task.FromResult(BindDocument(envoy));
        }

        public Document BindDocument(Envoy envoy)
        {
            var document = documents.FirstOrDefault(d => d.Envoy == envoy);
            if (document == null)
            {
                documents.Add(document = GetDocumentTypeInfo(envoy)?.CreateDocument(envoy) ?? new Document(envoy));
                document.Host ??= host;
                document.InitializeToEnvoy(envoy);
            }
            return document;
        }

        public IDocumentType GetDocumentTypeInfo(Envoy envoy) => DocumentTypes.TryGetValue(envoy.ModelDefinitionType, out var documentType) ? documentType : null;

        public IHostedDocumentEditor CreateHostedEditor(Document document, DocumentEditSite editSite) => new HostedDocumentEditor(document, editSite);

        public Document GetAlreadyBoundDocument(Envoy envoy) => documents.FirstOrDefault(d => d.Envoy == envoy);

        public void EditDocument(Document document, bool activate)
        {
            if (!EditedDocuments.Contains(document))
            {
                EditedDocuments.Add(document);
            }
            if (activate)
            {
                ActiveDocument = document;
            }
        }
    }
}
