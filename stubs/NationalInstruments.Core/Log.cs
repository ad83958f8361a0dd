// Stands in for the host framework's NationalInstruments.Core.Log: an assertion that, when it fails, writes its
// identifier and message to the trace, and an internal error report, written to the trace.
using System.Diagnostics;

namespace NationalInstruments.Core
{
    public static class Log
    {
        public static void Assert(uint id, bool condition, string message)
        {
            if (!condition)
            {
                Trace.TraceWarning($"Assertion {id} failed: {message}");
            }
        }

        public static void Assert(bool condition, string message) => Assert(0, condition, message);

        public static void ReportErrorInternal(uint id, string message) => Trace.TraceError($"Error {id}: {message}");
    }
}
