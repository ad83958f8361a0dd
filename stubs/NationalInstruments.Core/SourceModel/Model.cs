// Stands in for the host framework's source model: elements, definitions and content with their static
// property symbols, element creation (new or for parse, with post-parse fixups), components inserted and removed
// (recorded in the open transaction), attaching a tree to its services (again when they change), service queries
// and searchable services. Elements store what they are given and hand it back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.SourceModel
{
    /// <summary>A property of an element type that the host persists through its serializer.</summary>
    public sealed class PropertySymbol
    {
        internal PropertySymbol(Type ownerType, string name, Func<Element, object> get, Action<Element, object> set, PropertySerializer serializer, object defaultValue)
        {
            OwnerType = ownerType;
            Name = name;
            Get = get;
            Set = set;
            Serializer = serializer;
            DefaultValue = defaultValue;
        }

        public Type OwnerType { get; }

        public string Name { get; }

        public Func<Element, object> Get { get; }

        public Action<Element, object> Set { get; }

        public PropertySerializer Serializer { get; }

        public object DefaultValue { get; }
    }

    public interface IElementServices
    {
        Envoys.Envoy ReferencingEnvoy { get; }
    }

    /// <summary>The services of elements that no envoy references, such as a tree just parsed.</summary>
    internal sealed class UnreferencedElementServices : IElementServices
    {
        public static readonly UnreferencedElementServices Instance = new UnreferencedElementServices();

        public Envoys.Envoy ReferencingEnvoy => null;
    }

    public interface IFixupRegistrar
    {
        void RegisterPostParseFixup(Element element, Action<Element, IElementServices> fixup);
    }

    public interface IElementCreateInfo
    {
        bool ForParse { get; }

        IFixupRegistrar FixupRegistrar { get; }
    }

    public sealed class ElementCreateInfo : IElementCreateInfo, IFixupRegistrar
    {
        private readonly List<Action> fixups = new List<Action>();

        private ElementCreateInfo(bool forParse)
        {
            ForParse = forParse;
        }

        public static ElementCreateInfo ForNew => new ElementCreateInfo(false);

        public static ElementCreateInfo ForParsing() => new ElementCreateInfo(true);

        public bool ForParse { get; }

        public IFixupRegistrar FixupRegistrar => this;

        public void RegisterPostParseFixup(Element element, Action<Element, IElementServices> fixup) => fixups.Add(() => fixup(element, element.ElementServices));

        /// <summary>Runs the fixups registered while parsing, once the parsed properties are set.</summary>
        public void RunPostParseFixups()
        {
            var toRun = fixups.ToList();
            fixups.Clear();
            toRun.ForEach(f => f());
        }
    }

    public abstract class Element
    {
        private static readonly Dictionary<Type, List<PropertySymbol>> SymbolsByType = new Dictionary<Type, List<PropertySymbol>>();
        private readonly List<Element> components = new List<Element>();
        private TransactionManager ownTransactionManager;
        private bool attached;

        public abstract XName XmlElementName { get; }

        public Element Parent { get; private set; }

        public IEnumerable<Element> Components => components;

        /// <summary>The definition at the root of this element's tree.</summary>
        public Definition Definition => this as Definition ?? Parent?.Definition;

        public bool Rooted => Definition != null;

        public IElementServices ElementServices { get; private set; }

        /// <summary>The envoy that references the tree this element is in.</summary>
        public Envoys.Envoy ReferencingEnvoy => ElementServices?.ReferencingEnvoy;

        public TransactionManager TransactionManager => Parent?.TransactionManager ?? (ownTransactionManager ?? (ownTransactionManager = new TransactionManager()));

        public TransactionRecruiter TransactionRecruiter => TransactionManager.Recruiter;

        public static PropertySymbol ExposeStaticProperty<T>(string name, Func<T, object> get, Action<T, object> set, PropertySerializer serializer, object defaultValue)
            where T : Element
        {
            var symbol = new PropertySymbol(typeof(T), name, e => get((T)e), (e, v) => set((T)e, v), serializer, defaultValue);
            lock (SymbolsByType)
            {
                if (!SymbolsByType.TryGetValue(typeof(T), out var symbols))
                {
                    SymbolsByType[typeof(T)] = symbols = new List<PropertySymbol>();
                }
                symbols.Add(symbol);
            }
            return symbol;
        }

        /// <summary>
        /// A property that any envoy can carry (<see cref="Envoys.Envoy.SetPropertyValue"/>), named by its XML name; its
        /// changes join the open transaction.
        /// </summary>
        public static PropertySymbol ExposeEnlistedAttachedProperty(XName name, PropertySerializer serializer, object defaultValue, Type valueType)
        {
            return new PropertySymbol(typeof(Envoys.Envoy), name.ToString(), null, null, serializer, defaultValue);
        }

        /// <summary>The persisted properties of an element type and its bases.</summary>
        public static IReadOnlyList<PropertySymbol> GetPropertySymbols(Type type)
        {
            var result = new List<PropertySymbol>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (SymbolsByType)
                {
                    if (SymbolsByType.TryGetValue(t, out var symbols))
                    {
                        result.AddRange(symbols);
                    }
                }
            }
            return result;
        }

        /// <summary>Adds a component; an open transaction records the insert, so undo removes it.</summary>
        public void AddComponent(Element component)
        {
            Insert(component);
            TransactionManager.Enlist(new ComponentTransactionItem(this, component, true, reason => Apply(component, reason == TransactionReason.Redo)));
        }

        /// <summary>Removes a component; an open transaction records the removal, so undo puts it back.</summary>
        public void RemoveComponent(Element component)
        {
            Remove(component);
            TransactionManager.Enlist(new ComponentTransactionItem(this, component, false, reason => Apply(component, reason == TransactionReason.Undo)));
        }

        public virtual QueryResult<T> QueryService<T>()
            where T : class
        {
            return new QueryResult<T>(this as T);
        }

        /// <summary>The host attaches a created or parsed tree to its services, again when they change.</summary>
        public void AttachTree(IElementServices services)
        {
            if (!attached || ElementServices != services)
            {
                var first = !attached;
                attached = true;
                Attach(services);
                if (first)
                {
                    OnFirstAttach();
                }
            }
            foreach (var component in components.ToList())
            {
                component.AttachTree(services);
            }
        }

        private void Apply(Element component, bool present)
        {
            if (present)
            {
                Insert(component);
            }
            else
            {
                Remove(component);
            }
        }

        private void Insert(Element component)
        {
            component.Parent = this;
            components.Add(component);
            if (attached)
            {
                component.AttachTree(ElementServices);
            }
        }

        private void Remove(Element component)
        {
            components.Remove(component);
            component.Parent = null;
        }

        protected virtual void Initialize(IElementCreateInfo info)
        {
        }

        protected virtual void Attach(IElementServices services)
        {
            ElementServices = services;
        }

        protected virtual void OnFirstAttach()
        {
        }
    }

    public abstract class Definition : Element, CommonModel.IReflectableModel
    {
        public QualifiedName Name { get; set; } = new QualifiedName();

        /// <summary>The definition of the file this definition is saved in: the outermost definition of its tree.</summary>
        public Definition File => Parent?.Definition?.File ?? this;

        /// <summary>The type its definition factory is exported for, else the name of its XML element.</summary>
        public virtual BindingKeyword ModelDefinitionType =>
            GetType().GetMethods(BindingFlags.Public | BindingFlags.Static).SelectMany(m => m.GetCustomAttributes<ExportDefinitionFactoryAttribute>()).FirstOrDefault()?.DefinitionType
            ?? new BindingKeyword(XmlElementName.LocalName, XmlElementName.NamespaceName);

        /// <summary>The envoy that holds the definition; null while none does.</summary>
        public Envoys.Envoy ReferencingEnvoy => ElementServices?.ReferencingEnvoy;

        protected virtual bool UsesUniqueIdentifier => false;
    }

    public abstract class Content : Element
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ExportDefinitionFactoryAttribute : Attribute
    {
        public ExportDefinitionFactoryAttribute(string definitionType, string namespaceName = "")
        {
            DefinitionType = new BindingKeyword(definitionType, namespaceName);
        }

        public BindingKeyword DefinitionType { get; }
    }

    /// <summary>Marks a class that exposes attached properties under an XML namespace.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExposeAttachedPropertiesAttribute : Attribute
    {
        public ExposeAttachedPropertiesAttribute(Type exposingType, string namespaceName)
        {
            ExposingType = exposingType;
            NamespaceName = namespaceName;
        }

        public Type ExposingType { get; }

        public string NamespaceName { get; }
    }

    public interface ISearchable
    {
        IEnumerable<Element> ChildElements { get; set; }

        bool IsRootElementForEditor { get; set; }
    }

    public sealed class DefaultSearchableService : ISearchable
    {
        public DefaultSearchableService(Element element)
        {
            ChildElements = element.Components;
        }

        public IEnumerable<Element> ChildElements { get; set; }

        public bool IsRootElementForEditor { get; set; }
    }
}
