// Stands in for the host framework's dispatchers (NationalInstruments.Core): the dispatcher of the UI thread or of the
// current thread, and a timer that raises its tick on a dispatcher at an interval, over WPF's dispatcher timer.
using System;
using System.Windows.Threading;

namespace NationalInstruments.Core
{
    public enum PlatformDispatcherPriority
    {
        Background,
        Normal
    }

    public sealed class PlatformDispatcher
    {
        private PlatformDispatcher(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        public Dispatcher Dispatcher { get; }

        /// <summary>The dispatcher of the thread that first asked for it, taken as the UI thread.</summary>
        public static PlatformDispatcher UIDispatcher { get; } = new PlatformDispatcher(Dispatcher.CurrentDispatcher);

        public static PlatformDispatcher Current => new PlatformDispatcher(Dispatcher.CurrentDispatcher);
    }

    public sealed class PlatformDispatcherTimer : IDisposable
    {
        private readonly DispatcherTimer timer;

        public PlatformDispatcherTimer(TimeSpan interval, PlatformDispatcher dispatcher, PlatformDispatcherPriority priority, EventHandler tick)
        {
            timer = new DispatcherTimer(interval, priority == PlatformDispatcherPriority.Background ? DispatcherPriority.Background : DispatcherPriority.Normal, tick, dispatcher.Dispatcher);
            timer.Stop();
        }

        public bool IsEnabled => timer.IsEnabled;

        public void Start() => timer.Start();

        public void Stop() => timer.Stop();

        public void Dispose() => timer.Stop();
    }
}
