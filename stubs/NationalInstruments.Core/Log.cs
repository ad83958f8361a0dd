// Stands in for the host framework's NationalInstruments.Core.Log: an assertion that, when it fails, writes its
// identifier and message to the trace.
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
    }
}
