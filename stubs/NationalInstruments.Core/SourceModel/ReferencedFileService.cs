// Stands in for the host framework's referenced-file service (NationalInstruments.SourceModel.Envoys): the envoy
// service that knows where a referenced file is stored and loads it into the envoy's definition or saves it,
// through the file storage helper its service creates.
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.SourceModel.Envoys
{
    public interface IReferencedFileService
    {
        string StoragePath { get; }
    }

    /// <summary>Lets a service say whether it joins the project-wide load and unload of source files.</summary>
    public interface ISourceFileLifetimeManagement
    {
        bool ParticipatesInProjectWideSourceFileLifetimeManagement { get; }
    }

    public abstract class ReferencedFileService : EnvoyService, IReferencedFileService
    {
        private DefaultReferencedFileStorageHelper fileStorageHelper;

        public string StoragePath { get; set; }

        protected DefaultReferencedFileStorageHelper FileStorageHelper => fileStorageHelper ?? (fileStorageHelper = CreateFileStorageHelper());

        /// <summary>The content of a new file, for the host to write where it stores it.</summary>
        public abstract Stream SaveReferencedFileToStream();

        /// <summary>Reads the file at <see cref="StoragePath"/> into the envoy's definition.</summary>
        public Task LoadAsync() => FileStorageHelper.LoadAsync(new EnvoyLoadOptions());

        /// <summary>Writes the envoy's file to <see cref="StoragePath"/>.</summary>
        public Task SaveAsync() => FileStorageHelper.SaveAsync(new EnvoySaveOptions());

        protected abstract DefaultReferencedFileStorageHelper CreateFileStorageHelper();
    }

    public sealed class EnvoyLoadOptions
    {
    }

    public sealed class EnvoySaveOptions
    {
    }

    public static class ReferencedFileServiceExtensions
    {
        public static ReferencedFileService GetReferencedFileService(this Envoy envoy) => envoy.QueryService<IReferencedFileService>().OfType<ReferencedFileService>().FirstOrDefault();

        /// <summary>Where the envoy's file is stored.</summary>
        public static string GetFilePath(this Envoy envoy) => envoy.GetReferencedFileService()?.StoragePath;
    }
}
