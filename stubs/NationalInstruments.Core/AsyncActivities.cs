// Stands in for the host framework's scheduled activities (NationalInstruments.Core): an activity that runs an
// asynchronous function when its check allows, with the resources it needs and its priority.
using System;
using System.Threading.Tasks;

namespace NationalInstruments.Core
{
    public enum ActivityResourceAffinities
    {
        None
    }

    public enum AsyncTaskPriority
    {
        Background,
        UserAction
    }

    public sealed class BasicAsyncFuncActivity
    {
        private readonly Func<bool> _canRun;
        private readonly Func<Task<bool>> _run;

        public BasicAsyncFuncActivity(ActivityResourceAffinities affinities, AsyncTaskPriority priority, string name, Func<bool> canRun, Func<Task<bool>> run)
        {
            Name = name;
            _canRun = canRun;
            _run = run;
        }

        public string Name { get; }

        /// <summary>Runs the function when the check allows; false when it does not.</summary>
        public async Task<bool> RunAsync() => _canRun() && await _run();
    }
}
