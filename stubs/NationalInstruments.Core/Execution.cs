// Stands in for the host framework's execution services (NationalInstruments.Compiler, NationalInstruments.MocCommon.
// Execution): the execution service an envoy of a runnable definition has, which the host reserves while the
// definition runs and tells its subclass when that changes.
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Compiler
{
    public interface IExecutionService
    {
        /// <summary>Whether the definition is reserved for running.</summary>
        bool IsReserved { get; set; }
    }
}

namespace NationalInstruments.MocCommon.Execution
{
    /// <summary>A function that runs under the debugger.</summary>
    public interface IDebuggableFunction
    {
    }

    public abstract class ExecutionService : EnvoyService, Compiler.IExecutionService
    {
        private bool isReserved;

        public bool IsReserved
        {
            get => isReserved;
            set
            {
                if (isReserved != value)
                {
                    isReserved = value;
                    OnReservedUnreserved(value);
                }
            }
        }

        protected virtual void AssureDocumentListeningToDebugEvents(IDebuggableFunction debuggable)
        {
        }

        protected virtual void OnReservedUnreserved(bool hasBecomeReserved)
        {
        }
    }
}
