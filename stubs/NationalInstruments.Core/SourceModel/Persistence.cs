// Stands in for the host framework's NationalInstruments.SourceModel.Persistence: namespace schemas, their
// MEF export attribute, property serializers (strings, booleans, data types, qualified names, string lists), the
// escaping of values stored in XML, and the host's document load and save: the upgrade step (each namespace of a
// saved file runs its schema's mutations for the file's version, in version order), the parse step (each element
// goes to the XmlParserFactoryMethod of the schemas' assemblies, its persisted properties are set, then post-parse
// fixups run) and the save; and the creation of a new definition through the ExportDefinitionFactory of the
// schemas' assemblies.
//
// A saved file here is <SourceFile> holding one <Namespace Name="..." Version="..."/> per namespace it uses,
// then its content.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DynamicProperties;

namespace NationalInstruments.SourceModel.Persistence
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class XmlParserFactoryMethodAttribute : Attribute
    {
        public XmlParserFactoryMethodAttribute(string elementName, string namespaceName)
        {
            ElementName = XName.Get(elementName, namespaceName);
        }

        public XName ElementName { get; }
    }

    /// <summary>Turns a property value into the text of its XML attribute and back.</summary>
    public sealed class PropertySerializer
    {
        private readonly Func<object, string> serialize;
        private readonly Func<string, object> deserialize;

        public PropertySerializer(Func<object, string> serialize, Func<string, object> deserialize)
        {
            this.serialize = serialize;
            this.deserialize = deserialize;
        }

        public string Serialize(object value) => serialize(value);

        public object Deserialize(string text) => deserialize(text);
    }

    public static class PropertySerializers
    {
        public static readonly PropertySerializer StringSerializer = new PropertySerializer(
            v => DataValueSerializer.EscapeStringForXmlContent((string)v ?? string.Empty), DataValueSerializer.UnescapeStringFromXmlContent);

        public static readonly PropertySerializer BooleanSerializer = new PropertySerializer(
            v => (bool)v ? "true" : "false", t => bool.Parse(t));

        public static readonly PropertySerializer DataTypeSerializer = new PropertySerializer(v => ((NIType)v).ToString(), t => NIType.Parse(t));

        /// <summary>Data types here refer to no shared reference table, so there is nothing to defer.</summary>
        public static readonly PropertySerializer DataTypeSerializerDeferringDataTypeReferenceTableToParseComplete = DataTypeSerializer;

        /// <summary>Qualified names as their parts joined by "::".</summary>
        public static readonly PropertySerializer QualifiedNameSerializer = new PropertySerializer(
            v => string.Join("::", ((QualifiedName)v).Parts), t => new QualifiedName(t.Split(new[] { "::" }, StringSplitOptions.None)));

        /// <summary>Strings one per line, the lines escaped as one value.</summary>
        public static readonly PropertySerializer StringEnumerableSerializer = new PropertySerializer(
            v => DataValueSerializer.EscapeStringForXmlContent(string.Join("\n", (IEnumerable<string>)v)),
            t => t.Length == 0 ? Enumerable.Empty<string>() : DataValueSerializer.UnescapeStringFromXmlContent(t).Split('\n'));
    }

    public abstract class NamespaceSchema
    {
        protected NamespaceSchema(Assembly assembly)
        {
            Assembly = assembly;
        }

        public Assembly Assembly { get; }

        public Version Version { get; protected set; }

        public Version OldestCompatibleVersion { get; protected set; }

        public abstract string FeatureSetName { get; }

        public abstract string NamespaceName { get; }

        public virtual IEnumerable<IXmlMutation> Mutations => Enumerable.Empty<IXmlMutation>();
    }

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ParsableNamespaceSchemaAttribute : ExportAttribute
    {
        public ParsableNamespaceSchemaAttribute(string namespaceName, string version)
            : base(typeof(NamespaceSchema))
        {
            NamespaceName = namespaceName;
            Version = version;
        }

        public string NamespaceName { get; }

        public string Version { get; }
    }

    /// <summary>Keeps line breaks, tabs and backslashes of a value stored in an XML attribute.</summary>
    public static class DataValueSerializer
    {
        public static string EscapeStringForXmlContent(string value)
        {
            return value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
        }

        public static string UnescapeStringFromXmlContent(string value)
        {
            var result = new StringBuilder(value.Length);
            for (var i = 0; i < value.Length; i++)
            {
                var next = i + 1 < value.Length ? value[i + 1] : '\0';
                if (value[i] != '\\' || "\\rnt".IndexOf(next) < 0)
                {
                    result.Append(value[i]);
                    continue;
                }
                result.Append(next == 'r' ? '\r' : next == 'n' ? '\n' : next == 't' ? '\t' : '\\');
                i++;
            }
            return result.ToString();
        }
    }

    public static class SourceFile
    {
        public static readonly XName NamespaceEntry = "Namespace";

        /// <summary>
        /// Brings a saved file to the current format: for each namespace it declares, runs the schema's
        /// mutations whose version is at or above the file's, oldest first, then records the schema's version.
        /// A namespace that a mutation adds is upgraded in turn from the version the mutation gives.
        /// </summary>
        public static XElement Upgrade(XElement sourceFile, IEnumerable<NamespaceSchema> schemas)
        {
            var schemaByName = schemas.ToDictionary(s => s.NamespaceName);
            var pending = new Queue<KeyValuePair<string, Version>>(sourceFile.Elements(NamespaceEntry)
                .Select(e => new KeyValuePair<string, Version>((string)e.Attribute("Name"), ((string)e.Attribute("Version")).Parse())));
            var versions = new Dictionary<string, Version>();
            while (pending.Count > 0)
            {
                var entry = pending.Dequeue();
                if (!schemaByName.TryGetValue(entry.Key, out var schema))
                {
                    versions[entry.Key] = entry.Value;
                    continue;
                }
                if (entry.Value > schema.Version)
                {
                    throw new InvalidOperationException($"{entry.Key} {entry.Value.ToFormatString()} is newer than this version ({schema.Version.ToFormatString()}).");
                }
                foreach (var mutation in schema.Mutations.Where(m => m.Version >= entry.Value).OrderBy(m => m.Version).ThenBy(m => m.DateAdded).ToList())
                {
                    mutation.MutateForward(ref sourceFile, out var addedNamespaces);
                    foreach (var added in addedNamespaces ?? new Dictionary<string, Version>())
                    {
                        pending.Enqueue(added);
                    }
                }
                versions[entry.Key] = schema.Version;
            }
            sourceFile.Elements(NamespaceEntry).Remove();
            sourceFile.AddFirst(versions.Select(v => new XElement(NamespaceEntry, new XAttribute("Name", v.Key), new XAttribute("Version", v.Value.ToFormatString()))));
            return sourceFile;
        }

        /// <summary>Parses the content of an upgraded file into its elements; definitions take the given name.</summary>
        public static IReadOnlyList<Element> Parse(XElement sourceFile, IEnumerable<NamespaceSchema> schemas, string name)
        {
            var factories = schemas.Select(s => s.Assembly).Distinct().SelectMany(LoadableTypes)
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                .Select(m => new { Method = m, Attribute = m.GetCustomAttribute<XmlParserFactoryMethodAttribute>() })
                .Where(f => f.Attribute != null)
                .ToDictionary(f => f.Attribute.ElementName, f => f.Method);
            var info = ElementCreateInfo.ForParsing();
            var elements = sourceFile.Elements().Where(e => e.Name != NamespaceEntry)
                .Select(e => ParseElement(e, factories, info)).Where(e => e != null).ToList();
            foreach (var definition in elements.OfType<Definition>())
            {
                definition.Name = new QualifiedName(name);
            }
            info.RunPostParseFixups();
            elements.ForEach(e => e.AttachTree(UnreferencedElementServices.Instance));
            return elements;
        }

        /// <summary>Creates a new definition of the given type through the ExportDefinitionFactory of the schemas' assemblies.</summary>
        public static Definition CreateDefinition(BindingKeyword definitionType, IEnumerable<NamespaceSchema> schemas)
        {
            var factory = schemas.Select(s => s.Assembly).Distinct().SelectMany(LoadableTypes)
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                .First(m => m.GetCustomAttributes<ExportDefinitionFactoryAttribute>().Any(a => a.DefinitionType == definitionType));
            return (Definition)factory.Invoke(null, new object[] { ElementCreateInfo.ForNew });
        }

        /// <summary>Writes elements into a saved file at the current version of each namespace they use.</summary>
        public static XElement Save(IEnumerable<Element> elements, IEnumerable<NamespaceSchema> schemas)
        {
            var content = elements.Select(Save).ToList();
            var used = content.SelectMany(c => c.DescendantsAndSelf()).Select(e => e.Name.NamespaceName).Distinct().ToList();
            return new XElement("SourceFile",
                schemas.Where(s => used.Contains(s.NamespaceName)).Select(s => new XElement(NamespaceEntry, new XAttribute("Name", s.NamespaceName), new XAttribute("Version", s.Version.ToFormatString()))),
                content);
        }

        public static XElement Save(Element element)
        {
            var xml = new XElement(element.XmlElementName);
            foreach (var symbol in Element.GetPropertySymbols(element.GetType()))
            {
                var value = symbol.Get(element);
                if (!Equals(value, symbol.DefaultValue))
                {
                    xml.SetAttributeValue(symbol.Name, symbol.Serializer.Serialize(value));
                }
            }
            xml.Add(element.Components.Select(Save));
            return xml;
        }

        private static Element ParseElement(XElement xml, IDictionary<XName, MethodInfo> factories, ElementCreateInfo info)
        {
            if (!factories.TryGetValue(xml.Name, out var factory))
            {
                return null;
            }
            var element = (Element)factory.Invoke(null, new object[] { info });
            foreach (var symbol in Element.GetPropertySymbols(element.GetType()))
            {
                var attribute = xml.Attribute(symbol.Name);
                if (attribute != null)
                {
                    symbol.Set(element, symbol.Serializer.Deserialize(attribute.Value));
                }
            }
            foreach (var child in xml.Elements().Select(e => ParseElement(e, factories, info)).Where(c => c != null))
            {
                element.AddComponent(child);
            }
            return element;
        }

        internal static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes().Where(MembersLoad);
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null && MembersLoad(t));
            }
        }

        /// <summary>Whether the type's members can be read: not those that name an assembly missing here (WPF's under Mono).</summary>
        private static bool MembersLoad(Type type)
        {
            try
            {
                type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly).ToList().ForEach(m => m.GetCustomAttributes(typeof(Attribute), false));
                return true;
            }
            catch (Exception e) when (e is System.IO.FileNotFoundException || e is TypeLoadException)
            {
                return false;
            }
        }
    }
}
