// Stands in for the host framework's envoys (NationalInstruments.SourceModel.Envoys): an envoy is the element that
// stands for a definition in a project and hands out the services that the exported envoy service factories bind
// to its model definition type or keywords, creating and attaching each service once (the services of
// [ImmediateBind] factories as soon as the envoy joins a project), and holds the attached property values set on
// it. It holds what the host gives it: the envoys linked to it (the same item under other targets), whether it is
// under the null target, the loader of its definition and the caches of its definition kept in the user settings. An
// envoy deletes itself from its owner. (NationalInstruments.Core) the attribute that binds a part to a keyword.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;

namespace NationalInstruments.SourceModel.Envoys
{
    public partial class Envoy : Element
    {
        private readonly Dictionary<EnvoyServiceFactory, EnvoyService> services = new Dictionary<EnvoyServiceFactory, EnvoyService>();
        private readonly Dictionary<PropertySymbol, object> attachedValues = new Dictionary<PropertySymbol, object>();
        private Definition referenceDefinition;

        public Envoy(ICompositionHost host, QualifiedName name, BindingKeyword modelDefinitionType)
        {
            Host = host;
            Name = name;
            OverridingModelDefinitionType = modelDefinitionType;
            BindingKeywords = new List<BindingKeyword>();
        }

        public ICompositionHost Host { get; }

        public QualifiedName Name { get; set; }

        /// <summary>The definition type the envoy was made for, kept while its definition is not loaded.</summary>
        public BindingKeyword OverridingModelDefinitionType { get; set; }

        public BindingKeyword ModelDefinitionType => ReferenceDefinition?.ModelDefinitionType ?? OverridingModelDefinitionType;

        public IList<BindingKeyword> BindingKeywords { get; }

        /// <summary>The project the envoy is in.</summary>
        public Project Project { get; set; }

        /// <summary>True for a file created new until it is first saved.</summary>
        public bool IsNewAndUnsaved { get; set; }

        /// <summary>Raised when the envoys linked to this one change.</summary>
        public event EventHandler<LinkedEnvoysChangedEventArgs> LinkedEnvoysChangedEvent;

        public override XName XmlElementName => "Envoy";

        public IList<Envoy> LinkedEnvoys { get; } = new List<Envoy>();

        public bool UnderNullTarget { get; set; }

        /// <summary>Reads the envoy's definition when it is not loaded.</summary>
        public Func<Definition> Loader { get; set; }

        public IList<BasicModelCache> DefinitionCaches { get; } = new List<BasicModelCache>();

        public Definition ReferenceDefinition
        {
            get => referenceDefinition;
            set
            {
                referenceDefinition = value;
                if (value != null)
                {
                    value.Name = Name;
                    value.AttachTree(new EnvoyElementServices(this));
                }
            }
        }

        public Element ReferenceElement => ReferenceDefinition;

        /// <summary>The element the envoy is in, such as the envoy manager of the file that embeds it.</summary>
        public Element Owner => Parent;

        /// <summary>Takes the envoy out of its owner, in the open transaction.</summary>
        public void Delete() => Parent?.RemoveComponent(this);

        /// <summary>The transactions of its definition, or of its project while it has none loaded.</summary>
        public new TransactionManager TransactionManager => ReferenceDefinition?.TransactionManager ?? Project?.TransactionManager;

        public bool IsUnderNullTarget() => UnderNullTarget;

        /// <summary>Loads the definition if it is not loaded; the reference handed back keeps it.</summary>
        public Task<IDisposable> LoadAsync()
        {
            if (ReferenceDefinition == null && Loader != null)
            {
                ReferenceDefinition = Loader();
            }
            return System.Threading.Tasks.Task.FromResult<IDisposable>(new DefinitionReference(ReferenceDefinition));
        }

        /// <summary>The services of type T from the factories that bind to this envoy.</summary>
        public override QueryResult<T> QueryService<T>()
        {
            var factories = Host.GetSharedExportedValues<EnvoyServiceFactory>().Where(f => f.BindsTo(this) && f.Provides(typeof(T)));
            return new QueryResult<T>(factories.Select(GetService).OfType<T>().ToList());
        }

        /// <summary>Sets an attached property, recording the change in the project's open transaction.</summary>
        public void SetPropertyValue(PropertySymbol symbol, object value)
        {
            var oldValue = GetPropertyValue(symbol);
            attachedValues[symbol] = value;
            Project?.TransactionManager.Recruiter.EnlistPropertyItem(null, symbol.Name, oldValue, value, (v, reason) => attachedValues[symbol] = v, TransactionHints.Semantic);
        }

        public object GetPropertyValue(PropertySymbol symbol) => attachedValues.TryGetValue(symbol, out var value) ? value : symbol.DefaultValue;

        internal void BindImmediateServices()
        {
            foreach (var factory in Host.GetSharedExportedValues<EnvoyServiceFactory>().Where(f => f.BindsTo(this) && f.GetType().IsDefined(typeof(ImmediateBindAttribute), true)))
            {
                GetService(factory);
            }
        }

        private EnvoyService GetService(EnvoyServiceFactory factory)
        {
            if (!services.TryGetValue(factory, out var service))
            {
                services[factory] = service = factory.CreateServiceFor(this);
            }
            return service;
        }

        private sealed class DefinitionReference : IDisposable
        {
            public DefinitionReference(Definition definition)
            {
                Definition = definition;
            }

            public Definition Definition { get; private set; }

            public void Dispose() => Definition = null;
        }

        private sealed class EnvoyElementServices : IElementServices
        {
            public EnvoyElementServices(Envoy envoy)
            {
                ReferencingEnvoy = envoy;
            }

            public Envoy ReferencingEnvoy { get; }
        }
    }

    public abstract class EnvoyService
    {
        public Envoy AssociatedEnvoy { get; private set; }

        public ICompositionHost Host => AssociatedEnvoy?.Host;

        internal void Attach(Envoy envoy)
        {
            AssociatedEnvoy = envoy;
            OnAttached(envoy);
        }

        /// <summary>Called once the service is bound to its envoy.</summary>
        protected virtual void OnAttached(Envoy associatedEnvoy)
        {
        }

        protected virtual void OnDetach(Envoy associatedEnvoy)
        {
        }
    }

    public enum LinkedEnvoysChangedReason
    {
        Sibling,
        Other
    }

    public class LinkedEnvoysChangedEventArgs : EventArgs
    {
        public LinkedEnvoysChangedEventArgs(LinkedEnvoysChangedReason reason)
        {
            Reason = reason;
        }

        public LinkedEnvoysChangedReason Reason { get; }
    }

    public abstract class EnvoyServiceFactory
    {
        [Import]
        public ICompositionHost Host { get; set; }

        protected abstract EnvoyService CreateService();

        internal EnvoyService CreateServiceFor(Envoy envoy)
        {
            var service = CreateService();
            service?.Attach(envoy);
            return service;
        }

        internal bool BindsTo(Envoy envoy)
        {
            var type = GetType();
            return type.GetCustomAttributes<BindsToModelDefinitionTypeAttribute>(true).Any(a => a.Keyword.Equals(envoy.ModelDefinitionType))
                || type.GetCustomAttributes<BindsToKeywordAttribute>(true).Any(a => envoy.BindingKeywords.Contains(a.Keyword));
        }

        /// <summary>Whether the factory's service may be a T: T is what it declares, or a kind of it.</summary>
        internal bool Provides(Type serviceType)
        {
            var type = GetType();
            return type.GetCustomAttributes<ExportEnvoyServiceFactoryAttribute>(true).Select(a => a.ServiceType)
                .Concat(type.GetCustomAttributes<ProvidedInterfaceAttribute>(true).Select(a => a.Interface))
                .Any(declared => serviceType.IsAssignableFrom(declared) || declared.IsAssignableFrom(serviceType));
        }
    }

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ExportEnvoyServiceFactoryAttribute : ExportAttribute
    {
        public ExportEnvoyServiceFactoryAttribute(Type serviceType)
            : base(typeof(EnvoyServiceFactory))
        {
            ServiceType = serviceType;
        }

        public Type ServiceType { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BindsToModelDefinitionTypeAttribute : Attribute
    {
        public BindsToModelDefinitionTypeAttribute(string modelDefinitionType, string namespaceName = "")
        {
            Keyword = new BindingKeyword(modelDefinitionType, namespaceName);
        }

        public BindingKeyword Keyword { get; }

        public string BindsToModelDefinitionType => Keyword.LocalName;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvidedInterfaceAttribute : Attribute
    {
        public ProvidedInterfaceAttribute(Type providedInterface)
        {
            Interface = providedInterface;
        }

        public Type Interface { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ImmediateBindAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BindOnTargetedAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BindOnLoadedAttribute : Attribute
    {
    }
}

namespace NationalInstruments.Core
{
    using NationalInstruments.SourceModel.Envoys;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BindsToKeywordAttribute : Attribute
    {
        public BindsToKeywordAttribute(string keyword, string namespaceName = "")
        {
            Keyword = new BindingKeyword(keyword, namespaceName);
        }

        public BindingKeyword Keyword { get; }
    }
}
