using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    /// <summary>
    /// Used to perform definition/envoy registrations.
    /// </summary>
    internal sealed class AggregateTaskRegistrationUtilities
    {
        //-----------------------------------------------------------------------
        /// <summary>
        /// Registers the aggregate task.
        /// </summary>
        /// <param name="aggregateTaskName">Name of the aggregate task.</param>
        /// <param name="parent">Envoy on which to register the task.</param>
        public static void RegisterAggregateTask(QualifiedName aggregateTaskName, Envoy parent)
        {
            parent.TransactionManager.TransactTopLevel(
                "Register Aggregate Task",
                TransactionPurpose.Permanent,
                true,
                () =>
                {
                        // Runs inside a permanent top-level transaction so the added envoy is
                        // recorded as a permanent model change.
                        GetOrCreateAggregateTask(aggregateTaskName, parent);
                });
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Returns the qualified name of a potential AggregateTask.
        /// </summary>
        /// <param name="driverName"></param>
        /// <returns>Qualified name of a potential AggregateTask.</returns>
        public static QualifiedName MakeAggregateTaskName(string driverName)
        {
            // The aggregate name is always the driver name plus ".AggregateTask"; the dependency
            // relies on this same format.
            return new QualifiedName(driverName + ".AggregateTask");
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Creates and adds an embedded task to the immediate parent envoy if necessary.
        /// </summary>
        /// <param name="aggregateTaskName">Name of the aggregate task.</param>
        /// <param name="parent">parent envoy for the embedded task</param>
        /// <returns>An AggregateTask with <paramref name="aggregateTaskName" /> subordinate to <paramref name="parent" />, or null if <paramref name="parent" /> is not rooted</returns>
        static AggregateTask GetOrCreateAggregateTask(QualifiedName aggregateTaskName, Envoy parent)
        {
            // An unrooted parent gets nothing created and null is returned, which the caller
            // ignores.
            if (!parent.Rooted)
            {
                return null;
            }

            Envoy embeddedTaskEnvoy = null;
            // Reuses an existing aggregate with this name and type, so repeated registration adds
            // no duplicate.
            embeddedTaskEnvoy = parent.Envoys.FirstOrDefault(e => e.ModelDefinitionType == AggregateTask.DefinitionType && e.Name == aggregateTaskName);
            if (embeddedTaskEnvoy == null)
            {
                embeddedTaskEnvoy = parent.AddNewEmbeddedDefinitionReference(AggregateTask.DefinitionType, aggregateTaskName);
            }
            // Cast assumes the envoy's reference definition is an AggregateTask, which holds for
            // envoys matched or created with that definition type.
            return (AggregateTask)embeddedTaskEnvoy.ReferenceDefinition;
        }
    }
}
