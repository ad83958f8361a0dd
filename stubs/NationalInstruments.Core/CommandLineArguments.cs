// Stands in for the host framework's NationalInstruments.Core.CommandLineArguments: the arguments the application
// was started with, as "-name value" pairs (a name with no value has an empty one), names compared without case.
using System;
using System.Collections.Generic;

namespace NationalInstruments.Core
{
    public sealed class CommandLineArguments
    {
        private readonly Dictionary<string, string> arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CommandLineArguments(IReadOnlyList<string> args)
        {
            for (var i = 0; i < args.Count; i++)
            {
                if (args[i].StartsWith("-", StringComparison.Ordinal))
                {
                    var hasValue = i + 1 < args.Count && !args[i + 1].StartsWith("-", StringComparison.Ordinal);
                    arguments[args[i].TrimStart('-')] = hasValue ? args[++i] : string.Empty;
                }
            }
        }

        public bool TryGetArgument(string name, out string value) => arguments.TryGetValue(name, out value);
    }
}
