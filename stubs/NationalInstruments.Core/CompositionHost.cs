// Stands in for the host shell's MEF composition host (NationalInstruments.Composition.ICompositionHost):
// a thin layer over a System.ComponentModel.Composition container that also exports itself. Its UI thread is
// the thread that made it; work begun on it waits in a queue until the host runs its pending work (work invoked
// from another thread waits for that too).
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Threading;
using NationalInstruments.Core;

namespace NationalInstruments.Composition
{
    public interface ICompositionHost
    {
        T GetSharedExportedValue<T>();

        IEnumerable<T> GetSharedExportedValues<T>();

        void SatisfyImportsOnce(object part);

        void ComposeParts(params object[] parts);

        /// <summary>Whether the caller runs on the host's UI thread.</summary>
        bool CheckAccess();

        /// <summary>Runs the action later on the UI thread.</summary>
        void BeginInvoke(Action action, string name);

        /// <summary>Runs the action later on the UI thread, after the work of a higher priority.</summary>
        void BeginInvoke(AsyncTaskPriority priority, Action action, string name);

        /// <summary>Runs the action now on the UI thread, or later when called from another thread.</summary>
        void BeginInvokeIfNecessary(Action action, string name);

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        void InvokeIfNecessary(Action action, string name);
    }

    public class CompositionHost : ICompositionHost
    {
        private readonly Thread uiThread = Thread.CurrentThread;
        private readonly Queue<Action> pending = new Queue<Action>();

        public CompositionHost(ComposablePartCatalog catalog)
        {
            Container = new CompositionContainer(catalog);
            Container.ComposeExportedValue<ICompositionHost>(this);
        }

        public CompositionContainer Container { get; }

        public T GetSharedExportedValue<T>() => Container.GetExportedValueOrDefault<T>();

        public IEnumerable<T> GetSharedExportedValues<T>() => Container.GetExportedValues<T>();

        public void SatisfyImportsOnce(object part) => Container.SatisfyImportsOnce(part);

        public void ComposeParts(params object[] parts) => Container.ComposeParts(parts);

        public bool CheckAccess() => Thread.CurrentThread == uiThread;

        public void BeginInvoke(Action action, string name)
        {
            lock (pending)
            {
                pending.Enqueue(action);
            }
        }

        public void BeginInvoke(AsyncTaskPriority priority, Action action, string name) => BeginInvoke(action, name);

        /// <summary>Runs the action at once on the UI thread; from another thread, queues it and waits until the UI thread has run it.</summary>
        public void InvokeIfNecessary(Action action, string name)
        {
            if (CheckAccess())
            {
                action();
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                BeginInvoke(() =>
                {
                    action();
                    done.Set();
                }, name);
                done.Wait();
            }
        }

        public void BeginInvokeIfNecessary(Action action, string name)
        {
            if (CheckAccess())
            {
                action();
            }
            else
            {
                BeginInvoke(action, name);
            }
        }

        /// <summary>The UI thread's loop: runs the work begun so far, in order.</summary>
        public void RunPendingWork()
        {
            while (true)
            {
                Action next;
                lock (pending)
                {
                    if (pending.Count == 0)
                    {
                        return;
                    }
                    next = pending.Dequeue();
                }
                next();
            }
        }
    }
}
