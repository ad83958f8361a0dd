// Stands in for the host framework's NationalInstruments.Core.CommandExtensions: asks the shell to query again
// whether its commands can run (the stand-in tells whoever listens to RequerySuggested).
using System;

namespace NationalInstruments.Core
{
    public static class CommandExtensions
    {
        public static event EventHandler RequerySuggested;

        public static void InvalidateRequerySuggested() => RequerySuggested?.Invoke(null, EventArgs.Empty);
    }
}
