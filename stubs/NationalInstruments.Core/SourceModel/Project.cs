// Stands in for the host framework's project (NationalInstruments.SourceModel.Envoys.Project): the element of a
// project (the project of an envoy), with its files as envoys, its transactions, its active target (and its envoy), its storage (paths relative to the
// project's folder) and the user settings attached to it, one per element name. A file is added by path; its
// extension names its definition type (the file types the host was given), the envoy's referenced-file service
// takes the path, the services of [ImmediateBind] factories bind at once, and an existing file is loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.SourceModel.Envoys
{
    public class Project : Element
    {
        private readonly IDictionary<string, BindingKeyword> fileTypes;
        private readonly Dictionary<string, UserSetting> userSettings = new Dictionary<string, UserSetting>();
        private IReadOnlyList<Envoy> envoys = new List<Envoy>();

        /// <param name="fileTypes">The definition type of each file extension (".ext") the host knows.</param>
        /// <summary>The project the envoy belongs to.</summary>
        public static Project GetProject(Envoy envoy) => envoy.Project;

        public Project(ICompositionHost host, string storagePath, IDictionary<string, BindingKeyword> fileTypes)
        {
            Host = host;
            StoragePath = storagePath;
            this.fileTypes = fileTypes;
            StorageManager = new StorageManager(this);
        }

        public override XName XmlElementName => "Project";

        public ICompositionHost Host { get; }

        public string StoragePath { get; }

        public new TransactionManager TransactionManager { get; } = new TransactionManager();

        /// <summary>True for a project never saved: it has no storage path.</summary>
        public bool IsNewAndUnsaved => string.IsNullOrEmpty(StoragePath);

        public IEnumerable<Envoy> EnvoysInSourceFile => envoys;

        public ITargetScopeService ActiveTarget { get; set; }

        /// <summary>The envoy of the active target, under which new items go.</summary>
        public Envoy ActiveTargetEnvoy { get; set; }

        public bool IsClosing { get; set; }

        public bool IsDefault { get; set; }

        public bool IsSingleDirectoryProject { get; set; }

        public IList<Lazy<StorageType, StorageTypeMetadata>> StorageTypes { get; } = new List<Lazy<StorageType, StorageTypeMetadata>>();

        public StorageManager StorageManager { get; }

        public UserSetting GetUserSetting(string elementName) => userSettings.TryGetValue(elementName, out var setting) ? setting : null;

        public void SetUserSetting(UserSetting setting)
        {
            setting.Element = this;
            userSettings[setting.XmlElementName.LocalName] = setting;
        }

        /// <summary>Adds the file at the path (under <paramref name="parent"/>, the project's root when null) and loads it.</summary>
        public Envoy AddExistingFile(Envoy parent, string filePath)
        {
            var envoy = AddFile(filePath, null);
            ReferencedFileServiceHelpers.GetReferencedFileService(envoy).LoadAsync().IgnoreAwait(nameof(AddExistingFile));
            return envoy;
        }

        /// <summary>Adds a file that does not exist yet, holding a new definition of its type; saving writes it.</summary>
        public Envoy AddNewFile(string filePath)
        {
            return AddFile(filePath, SourceFile.CreateDefinition(FileTypeOf(filePath), Host.GetSharedExportedValues<NamespaceSchema>()));
        }

        private Envoy AddFile(string filePath, Definition newDefinition)
        {
            var envoy = new Envoy(Host, new QualifiedName(Path.GetFileName(filePath)), FileTypeOf(filePath)) { Project = this };
            if (newDefinition != null)
            {
                envoy.ReferenceDefinition = newDefinition;
                envoy.IsNewAndUnsaved = true;
            }
            ReferencedFileServiceHelpers.GetReferencedFileService(envoy).StoragePath = Path.GetFullPath(filePath);
            var oldEnvoys = envoys;
            envoys = envoys.Concat(new[] { envoy }).ToList();
            TransactionManager.Recruiter.EnlistPropertyItem(null, nameof(EnvoysInSourceFile), oldEnvoys, envoys, (value, reason) => envoys = value, TransactionHints.Semantic);
            envoy.BindImmediateServices();
            return envoy;
        }

        private BindingKeyword FileTypeOf(string filePath)
        {
            var extension = Path.GetExtension(filePath);
            return fileTypes.TryGetValue(extension, out var fileType) ? fileType : throw new NotSupportedException($"No file type is known for \"{extension}\" files.");
        }
    }

    /// <summary>The target whose scope the project's items are in.</summary>
    public interface ITargetScopeService
    {
    }

    /// <summary>How a project stores a file.</summary>
    public sealed class StorageType
    {
        public StorageType(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public sealed class StorageTypeMetadata
    {
        public StorageTypeMetadata(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; }
    }

    public sealed class StorageManager
    {
        private readonly Project project;

        internal StorageManager(Project project)
        {
            this.project = project;
        }

        public StorageType StorageType { get; set; } = new StorageType("Project");

        private string ProjectFolder => Path.GetDirectoryName(project.StoragePath);

        public string MakeFullStoragePath(string relativePath) => Path.GetFullPath(Path.Combine(ProjectFolder, relativePath));

        public string CreateRelativeStoragePath(string fullPath)
        {
            var folder = new Uri(ProjectFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            return Uri.UnescapeDataString(folder.MakeRelativeUri(new Uri(fullPath)).ToString()).Replace('/', Path.DirectorySeparatorChar);
        }
    }

    /// <summary>A setting kept for an element (such as a project) in the user's settings rather than in its file.</summary>
    public abstract class UserSetting : Element
    {
        protected UserSetting()
        {
        }

        protected UserSetting(Element element)
        {
            Element = element;
        }

        /// <summary>The element the setting belongs to.</summary>
        public Element Element { get; internal set; }
    }
}
