/*
 * MEF-exported factory that creates a TaskExecutionService as the execution service for envoys
 * bound to the Task model definition type once targeted.
 */
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.Compiler;
using System.Threading.Tasks;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    [Foundation.Preserve(AllMembers = true)]
    [ExportEnvoyServiceFactory(typeof(IExecutionService))]
    [BindsToModelDefinitionType("NationalInstruments.InstrumentFramework.Document.SourceModel.Task")]
    [BindOnTargeted]
    public sealed class TaskExecutionServiceFactory : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            return new TaskExecutionService();
        }
    }
}
