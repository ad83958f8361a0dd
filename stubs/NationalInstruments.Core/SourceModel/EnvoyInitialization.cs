// Stands in for the host's creation of a new project item: the envoy asks the initialize-envoy service bound to
// the item's type which definition type to make and which keywords to carry, creates the definition through the
// ExportDefinitionFactory method of the namespace schemas' assemblies for that type, then lets the service finish
// the new definition.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.SourceModel.Envoys
{
    public interface IInitializeEnvoy
    {
        BindingKeyword InitializeItem(Envoy envoy, IList<BindingKeyword> addKeywords, IList<BindingKeyword> removeKeywords, bool newDefinition);

        void FinalizeInitialization(Envoy envoy, bool newDefinition);
    }

    public static class EnvoyInitialization
    {
        /// <summary>Makes the envoy's new definition with the factories of the namespace schemas' assemblies.</summary>
        public static Definition CreateNewDefinition(this Envoy envoy)
        {
            var initializer = envoy.QueryService<IInitializeEnvoy>().FirstOrDefault();
            var addKeywords = new List<BindingKeyword>();
            var removeKeywords = new List<BindingKeyword>();
            var definitionType = initializer?.InitializeItem(envoy, addKeywords, removeKeywords, true) ?? envoy.OverridingModelDefinitionType;
            foreach (var keyword in removeKeywords)
            {
                envoy.BindingKeywords.Remove(keyword);
            }
            foreach (var keyword in addKeywords.Where(k => !envoy.BindingKeywords.Contains(k)))
            {
                envoy.BindingKeywords.Add(keyword);
            }
            envoy.ReferenceDefinition = SourceFile.CreateDefinition(definitionType, envoy.Host.GetSharedExportedValues<NamespaceSchema>());
            initializer?.FinalizeInitialization(envoy, true);
            return envoy.ReferenceDefinition;
        }
    }
}
