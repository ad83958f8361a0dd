/*
 * Execution service for task documents: it forwards reservation changes to the bound TaskDocument
 * on the host's dispatcher and refuses debug-event listening.
 */
using NationalInstruments.ExecutionFramework;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.MocCommon.Execution;
using NationalInstruments.Shell;
using System;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    public sealed class TaskExecutionService : ExecutionService
    {
        protected override void AssureDocumentListeningToDebugEvents(IDebuggableFunction debuggable)
        {
            throw new NotSupportedException();
        }

        protected override void OnReservedUnreserved(bool hasBecomeReserved)
        {
            base.OnReservedUnreserved(hasBecomeReserved);
            // After the base class has handled the change, the document notification is queued
            // through Host.BeginInvoke rather than run inline.
            this.AssociatedEnvoy.Host.BeginInvoke(() =>
            {
                // The envoy can be detached by the time the queued work runs, so it is checked
                // again here.
                if (this.AssociatedEnvoy == null)
                {
                    return;
                }

                var document = this.AssociatedEnvoy.Host.GetSharedExportedValue<IDocumentManager>().GetAlreadyBoundDocument(this.AssociatedEnvoy) as TaskDocument;
                if (document == null)
                {
                    return;
                }

                document.OnTaskReserveUnreserve();
            }, "OnReservedUnreserved");
        }
    }
}
