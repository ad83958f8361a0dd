// Stands in for the host framework's referenced-file storage helpers (NationalInstruments.SourceModel.Envoys):
// a load opens the envoy's file and hands the stream to the helper's reader, whose definition the envoy then
// holds; a save creates the file and hands the stream to the helper's writer, after which the file is no
// longer new.
using System.IO;
using System.Threading.Tasks;
using NationalInstruments.Composition;

namespace NationalInstruments.SourceModel.Envoys
{
    public abstract class DefaultReferencedFileStorageHelper
    {
        protected DefaultReferencedFileStorageHelper(Envoy envoy)
        {
            Envoy = envoy;
        }

        public Envoy Envoy { get; }

        public ICompositionHost Host => Envoy.Host;

        public abstract Task LoadAsync(EnvoyLoadOptions loadOptions);

        public abstract Task SaveAsync(EnvoySaveOptions saveOptions);
    }

    public abstract class ReferencedFileStorageHelper<T> : DefaultReferencedFileStorageHelper
        where T : Definition
    {
        protected ReferencedFileStorageHelper(Envoy envoy)
            : base(envoy)
        {
        }

        public override async Task LoadAsync(EnvoyLoadOptions loadOptions)
        {
            using (var stream = File.OpenRead(Envoy.GetFilePath()))
            {
                Envoy.ReferenceDefinition = await ReadFromStreamAsync(stream, loadOptions);
            }
        }

        /// <summary>Saves through <see cref="WriteToStreamAsync"/>.</summary>
        public override async Task SaveAsync(EnvoySaveOptions saveOptions)
        {
            using (var stream = File.Create(Envoy.GetFilePath()))
            {
                await WriteToStreamAsync(stream, saveOptions);
            }
            Envoy.IsNewAndUnsaved = false;
        }

        protected abstract Task<T> ReadFromStreamAsync(Stream stream, EnvoyLoadOptions loadOptions);

        protected abstract Task WriteToStreamAsync(Stream stream, EnvoySaveOptions options);

        protected abstract Stream SaveFileDataToStream(T data);
    }
}
