// Stands in for the host framework's NationalInstruments.Core.AsyncHelpers: a completed task (of a value), and running a task
// without awaiting it while still reporting its failure (here to the trace, with the caller's name).
using System.Diagnostics;
using System.Threading.Tasks;

namespace NationalInstruments.Core
{
    public static class AsyncHelpers
    {
        public static Task CompletedTask => Task.CompletedTask;

        public static Task<bool> CompletedTaskFromBoolean(bool value) => Task.FromResult(value);

        public static void IgnoreAwait(this Task task, string callerName = null)
        {
            task.ContinueWith(t => Trace.TraceError($"{callerName}: {t.Exception.GetBaseException()}"), TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
