// Stands in for the host framework's envoy manager files (NationalInstruments.SourceModel.Envoys): the creation
// info of a new item (its type, its name, the services attached to it and, from a stream, its content), the locked source file the host hands
// back for a new envoy, the envoys that an envoy's file embeds (each added as a new project item is made, named
// apart from the others), and the host's referenced-file service of a source file, which saves the envoy's
// definition holding each embedded definition (a Name attribute gives its envoy's name) and loads it back.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.SourceModel.Envoys
{
    public sealed class EnvoyCreateInfo
    {
        private readonly List<object> services = new List<object>();

        private EnvoyCreateInfo(BindingKeyword modelDefinitionType, string name)
        {
            ModelDefinitionType = modelDefinitionType;
            Name = name;
        }

        public BindingKeyword ModelDefinitionType { get; }

        public string Name { get; }

        public static EnvoyCreateInfo CreateForNew(string modelDefinitionType, string name) => new EnvoyCreateInfo(modelDefinitionType, name);

        /// <summary>The creation of an item from a file's content given as a stream.</summary>
        public static EnvoyCreateInfo CreateForStream(string modelDefinitionType, string name, System.IO.Stream stream) => new EnvoyCreateInfo(modelDefinitionType, name) { Stream = stream };

        /// <summary>The content of the file, for an item made from a stream.</summary>
        public System.IO.Stream Stream { get; private set; }

        /// <summary>Gives the creation a service (such as create options) that the new item's type asks for.</summary>
        public void AttachService(object service) => services.Add(service);

        public QueryResult<T> QueryService<T>() => new QueryResult<T>(services.OfType<T>().ToList());
    }

    /// <summary>A source file the host keeps loaded while the caller holds it.</summary>
    public interface ILockedSourceFile : System.IDisposable
    {
        Envoy Envoy { get; }
    }

    /// <summary>The envoys embedded in the file of <see cref="ReferencingEnvoy"/>; they are its components.</summary>
    public sealed class EnvoyManagerFile : Element
    {
        internal EnvoyManagerFile(Envoy referencingEnvoy)
        {
            ReferencingEnvoy = referencingEnvoy;
            AttachTree(new ReferencingServices(referencingEnvoy));
        }

        public Envoy ReferencingEnvoy { get; }

        public override XName XmlElementName => "EnvoyManagerFile";

        public IEnumerable<Envoy> GetDescendantEnvoys() => Components.OfType<Envoy>();

        public IEnumerable<Envoy> Envoys => GetDescendantEnvoys();

        public IEnumerable<Envoy> EnvoysInSourceFile => GetDescendantEnvoys();

        /// <summary>
        /// Embeds a new item: an envoy of the type asked for, whose definition is made as a new project item's is; a
        /// name already taken gets a number (" 2", " 3", ...) before its extension.
        /// </summary>
        public Envoy AddNewEmbeddedDefinitionReference(EnvoyCreateInfo createInfo)
        {
            var taken = GetDescendantEnvoys().Select(e => e.Name.Last).ToList();
            var name = Enumerable.Range(1, int.MaxValue)
                .Select(n => n == 1 ? createInfo.Name : $"{Path.GetFileNameWithoutExtension(createInfo.Name)} {n}{Path.GetExtension(createInfo.Name)}")
                .First(n => !taken.Contains(n));
            var envoy = Embed(name, createInfo.ModelDefinitionType);
            envoy.CreateNewDefinition();
            return envoy;
        }

        internal Envoy Embed(string name, BindingKeyword modelDefinitionType)
        {
            var envoy = new Envoy(ReferencingEnvoy.Host, new QualifiedName(name), modelDefinitionType) { Project = ReferencingEnvoy.Project };
            AddComponent(envoy);
            return envoy;
        }

        private sealed class ReferencingServices : IElementServices
        {
            public ReferencingServices(Envoy envoy)
            {
                ReferencingEnvoy = envoy;
            }

            public Envoy ReferencingEnvoy { get; }
        }
    }

    public static class EnvoyManagerExtensions
    {
        private static readonly ConditionalWeakTable<Envoy, EnvoyManagerFile> Managers = new ConditionalWeakTable<Envoy, EnvoyManagerFile>();

        public static EnvoyManagerFile GetReferencedEnvoyManager(this Envoy envoy) => Managers.GetValue(envoy, e => new EnvoyManagerFile(e));
    }

    public static class ReferencedFileServiceHelpers
    {
        private static readonly ConditionalWeakTable<Envoy, ReferencedFileService> SourceFileServices = new ConditionalWeakTable<Envoy, ReferencedFileService>();

        /// <summary>The service bound to the envoy's type, or else the host's service of a source file.</summary>
        public static ReferencedFileService GetReferencedFileService(Envoy envoy) => envoy.GetReferencedFileService() ?? SourceFileServices.GetValue(envoy, e =>
        {
            var service = new SourceFileService();
            service.Attach(e);
            return service;
        });

        private sealed class SourceFileService : ReferencedFileService
        {
            private static readonly XName NameAttribute = "Name";

            public override Stream SaveReferencedFileToStream()
            {
                var stream = new MemoryStream();
                Save().Save(stream);
                return stream;
            }

            protected override DefaultReferencedFileStorageHelper CreateFileStorageHelper() => new StorageHelper(this);

            private IEnumerable<NamespaceSchema> Schemas => AssociatedEnvoy.Host.GetSharedExportedValues<NamespaceSchema>();

            private XElement Save()
            {
                var embedded = AssociatedEnvoy.GetReferencedEnvoyManager().GetDescendantEnvoys().ToList();
                var file = SourceFile.Save(new[] { AssociatedEnvoy.ReferenceDefinition }.Concat(embedded.Select(e => e.ReferenceDefinition)), Schemas);
                var content = file.Elements().Where(e => e.Name != SourceFile.NamespaceEntry).ToList();
                for (var i = 0; i < embedded.Count; i++)
                {
                    content[i + 1].Remove();
                    content[i + 1].SetAttributeValue(NameAttribute, embedded[i].Name.Last);
                    content[0].Add(content[i + 1]);
                }
                return file;
            }

            private void Load()
            {
                var schemas = Schemas.ToList();
                var file = SourceFile.Upgrade(XElement.Load(StoragePath), schemas);
                var embedded = file.Elements().First(e => e.Name != SourceFile.NamespaceEntry).Elements().Where(e => e.Attribute(NameAttribute) != null).ToList();
                embedded.ForEach(e => e.Remove());
                AssociatedEnvoy.ReferenceDefinition = SourceFile.Parse(file, schemas, AssociatedEnvoy.Name.Last).OfType<Definition>().Single();
                foreach (var element in embedded)
                {
                    var name = (string)element.Attribute(NameAttribute);
                    var definition = SourceFile.Parse(new XElement(file.Name, file.Elements(SourceFile.NamespaceEntry), element), schemas, name).OfType<Definition>().Single();
                    AssociatedEnvoy.GetReferencedEnvoyManager().Embed(name, definition.ModelDefinitionType).ReferenceDefinition = definition;
                }
            }

            private sealed class StorageHelper : DefaultReferencedFileStorageHelper
            {
                private readonly SourceFileService service;

                public StorageHelper(SourceFileService service)
                    : base(service.AssociatedEnvoy)
                {
                    this.service = service;
                }

                public override Task LoadAsync(EnvoyLoadOptions loadOptions)
                {
                    service.Load();
                    return Task.CompletedTask;
                }

                public override Task SaveAsync(EnvoySaveOptions saveOptions)
                {
                    service.Save().Save(service.StoragePath);
                    Envoy.IsNewAndUnsaved = false;
                    return Task.CompletedTask;
                }
            }
        }
    }
}
