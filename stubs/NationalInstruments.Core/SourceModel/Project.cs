// Stands in for the host framework's project (NationalInstruments.SourceModel.Envoys.Project): the files of a
// project as envoys, its transactions, its active target and storage. A file is added by path; its extension
// names its definition type (the file types the host was given), the envoy's referenced-file service takes the
// path, the services of [ImmediateBind] factories bind at once, and an existing file is loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.SourceModel.Envoys
{
    public class Project
    {
        private readonly IDictionary<string, BindingKeyword> fileTypes;
        private IReadOnlyList<Envoy> envoys = new List<Envoy>();

        /// <param name="fileTypes">The definition type of each file extension (".ext") the host knows.</param>
        public Project(ICompositionHost host, string storagePath, IDictionary<string, BindingKeyword> fileTypes)
        {
            Host = host;
            StoragePath = storagePath;
            this.fileTypes = fileTypes;
        }

        public ICompositionHost Host { get; }

        public string StoragePath { get; }

        public TransactionManager TransactionManager { get; } = new TransactionManager();

        public IEnumerable<Envoy> EnvoysInSourceFile => envoys;

        public ITargetScopeService ActiveTarget { get; set; }

        public bool IsClosing { get; set; }

        public bool IsDefault { get; set; }

        public bool IsSingleDirectoryProject { get; set; }

        public IList<Lazy<StorageType, StorageTypeMetadata>> StorageTypes { get; } = new List<Lazy<StorageType, StorageTypeMetadata>>();

        public StorageManager StorageManager { get; } = new StorageManager();

        /// <summary>Adds the file at the path (under <paramref name="parent"/>, the project's root when null) and loads it.</summary>
        public Envoy AddExistingFile(Envoy parent, string filePath)
        {
            var envoy = AddFile(filePath, null);
            envoy.GetReferencedFileService().LoadAsync().IgnoreAwait(nameof(AddExistingFile));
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
            envoy.GetReferencedFileService().StoragePath = Path.GetFullPath(filePath);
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
        public StorageType StorageType { get; set; } = new StorageType("Project");
    }
}
