// Stands in for the host framework's envoy scopes: an envoy (such as a target) holds the envoys embedded in it,
// which are in its scope; an embedded envoy is added as the host gives it, or made new for a definition type (its
// definition created as a new project item is), recorded in the open transaction. An envoy is rooted while it is in
// a project, itself or through its scope; its name relative to its scope is its own name.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;

namespace NationalInstruments.SourceModel.Envoys
{
    public partial class Envoy
    {
        private IReadOnlyList<Envoy> embedded = new List<Envoy>();

        /// <summary>The envoy this one is embedded in; null for one at the top.</summary>
        public Envoy ParentScope { get; private set; }

        /// <summary>The envoys embedded in this one.</summary>
        public IEnumerable<Envoy> Envoys => embedded;

        /// <summary>The envoys a qualified name in this scope can name: the embedded ones.</summary>
        public IEnumerable<Envoy> QualifiedTargets => embedded;

        public new bool Rooted => Project != null || ParentScope?.Rooted == true;

        public QualifiedName MakeRelativeDependencyName() => Name;

        /// <summary>Embeds the envoy in this one.</summary>
        public Envoy AddEmbeddedEnvoy(Envoy envoy)
        {
            envoy.ParentScope = this;
            var old = embedded;
            embedded = embedded.Concat(new[] { envoy }).ToList();
            TransactionManager?.Recruiter.EnlistPropertyItem(this, nameof(Envoys), old, embedded, (value, reason) => embedded = value, TransactionHints.Semantic);
            return envoy;
        }

        /// <summary>Embeds a new envoy with a new definition of the type, made as a new project item is.</summary>
        public Envoy AddNewEmbeddedDefinitionReference(BindingKeyword definitionType, QualifiedName name)
        {
            var envoy = AddEmbeddedEnvoy(new Envoy(Host, name, definitionType) { Project = Project });
            envoy.CreateNewDefinition();
            envoy.BindImmediateServices();
            return envoy;
        }
    }
}
