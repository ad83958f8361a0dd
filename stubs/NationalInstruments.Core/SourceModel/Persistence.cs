// Stands in for the host framework's NationalInstruments.SourceModel.Persistence: namespace schemas, their
// MEF export attribute, the escaping of values stored in XML, and the upgrade step of the host's document
// load (each namespace of a saved file runs its schema's mutations for the file's version, in version order).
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
using NationalInstruments.DynamicProperties;

namespace NationalInstruments.SourceModel.Persistence
{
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
    }
}
