// Stands in for the host shell's file types (NationalInstruments.Shell): the file type of each definition type, which
// adds a new item's envoy or an envoy for a file given as a stream (written into the active project's folder, added to
// the project and loaded as the host loads files), and the result of such an add: the envoy and its load.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Shell
{
    public interface IFileType
    {
        ILockedSourceFile AddNewEnvoy(Element parent, EnvoyCreateInfo createInfo);

        EnvoyAndLoadResult AddEnvoyForStream(Element parent, EnvoyCreateInfo createInfo);
    }

    public interface IFileTypeManager
    {
        IFileType GetFileType(string modelDefinitionType);
    }

    /// <summary>The file types of the host, by definition type.</summary>
    public sealed class FileTypeManager : IFileTypeManager
    {
        public IDictionary<string, IFileType> FileTypes { get; } = new Dictionary<string, IFileType>();

        public IFileType GetFileType(string modelDefinitionType) => FileTypes[modelDefinitionType];
    }

    public sealed class EnvoyAndLoadResult
    {
        public EnvoyAndLoadResult(Envoy envoy, Task<ILockedSourceFile> loadTask)
        {
            Envoy = envoy;
            LoadTask = loadTask;
        }

        public Envoy Envoy { get; }

        /// <summary>Ends with the loaded file, held until disposed.</summary>
        public Task<ILockedSourceFile> LoadTask { get; }
    }

    public abstract partial class EnvoyManagerDocumentType : IFileType
    {
        public EnvoyAndLoadResult AddEnvoyForStream(Element parent, EnvoyCreateInfo createInfo)
        {
            var project = Host.GetSharedExportedValue<IDocumentManager>().ActiveProject;
            var path = Path.Combine(Path.GetDirectoryName(project.StoragePath), createInfo.Name);
            using (var file = File.Create(path))
            {
                createInfo.Stream.CopyTo(file);
            }
            // The project loads the file it adds.
            var envoy = project.AddExistingFile(null, path);
            return new EnvoyAndLoadResult(envoy, Task.FromResult<ILockedSourceFile>(new LockedSourceFile(envoy)));
        }
    }
}
