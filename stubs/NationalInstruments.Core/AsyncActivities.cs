// Stands in for the host framework's scheduled activities (NationalInstruments.Core): an activity that runs an
// asynchronous function when its check allows, with the resources it needs and its priority; work begun on the host's UI
// thread at a priority.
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
        Medium,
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

    public static class CompositionHostInvokeExtensions
    {
        /// <summary>Runs the action later on the host's UI thread (the stand-in host runs work in the order it is begun).</summary>
        public static void BeginInvoke(this NationalInstruments.Composition.ICompositionHost host, AsyncTaskPriority priority, Action action, string name) =>
            host.BeginInvoke(action, name);
    }
}
