// Stands in for the host framework's NationalInstruments.SourceModel.Mutation helpers: the base of
// forward-only mutations, the mutation that moves a document's elements from one namespace to another, and
// new content ids.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;

namespace NationalInstruments.SourceModel.Mutation
{
    public abstract class ForwardMutation : IXmlMutation
    {
        protected ForwardMutation(string version, DateTime dateAdded)
        {
            Version = version.Parse();
            DateAdded = dateAdded;
        }

        public virtual MutationAttributes Attributes => MutationAttributes.ForwardMutation;

        public DateTime DateAdded { get; }

        public Version Version { get; }

        public abstract bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces);

        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>Moves every element and attribute of one namespace into another, which then stands at the given version.</summary>
    public sealed class NamespaceRenameMutation : IXmlMutation
    {
        private readonly XNamespace oldNamespace;
        private readonly XNamespace newNamespace;
        private readonly Version newNamespaceVersion;

        public NamespaceRenameMutation(string oldNamespace, string newNamespace, Version version, DateTime dateAdded, MutationAttributes attributes, Version newNamespaceVersion)
        {
            this.oldNamespace = oldNamespace;
            this.newNamespace = newNamespace;
            Version = version;
            DateAdded = dateAdded;
            Attributes = attributes;
            this.newNamespaceVersion = newNamespaceVersion;
        }

        public MutationAttributes Attributes { get; }

        public DateTime DateAdded { get; }

        public Version Version { get; }

        public bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            var renamed = false;
            foreach (var element in rootElement.DescendantsAndSelf().Where(e => e.Name.Namespace == oldNamespace))
            {
                element.Name = newNamespace + element.Name.LocalName;
                renamed = true;
            }
            foreach (var declaration in rootElement.DescendantsAndSelf().Attributes().Where(a => a.IsNamespaceDeclaration && a.Value == oldNamespace.NamespaceName).ToList())
            {
                declaration.Value = newNamespace.NamespaceName;
            }
            if (renamed)
            {
                addedNamespaces = new Dictionary<string, Version> { [newNamespace.NamespaceName] = newNamespaceVersion };
            }
            return renamed;
        }

        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            throw new NotSupportedException();
        }
    }

    public static class MutationHelpers
    {
        public static string MakeNewContentId() => Guid.NewGuid().ToString("N");
    }
}
