/*
 * Batches actions per owner so only the latest action queued for each owner runs, and runs the
 * batch on a periodic dispatcher timer. AddAction may be called from any thread; the dictionary is
 * guarded by a lock and swapped out whole when processed. Start must be called before anything
 * runs; each tick calls ProcessPendingDataChanges. That method either runs each action inline on
 * the timer's dispatcher or queues it through the host at background priority. Stop halts the
 * timer and Dispose releases it; neither runs nor clears actions still pending.
 */
using NationalInstruments.Composition;
using NationalInstruments.Core;
using System;
using System.Collections.Generic;
using System.Windows;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    public class ActionCollator : IDisposable
    {
        public ActionCollator(ICompositionHost host, TimeSpan periodicProcessingTimespan, bool backgroundPriority)
        {
            Host = host;
            PeriodicProcessingTimespan = periodicProcessingTimespan;
            BackgroundPriority = backgroundPriority;
        }

        private bool BackgroundPriority { get; set; }

        private ICompositionHost Host { get; set; }

        private readonly object _dictionaryLock = new object();
        private Dictionary<object, Action> _actionDictionary = new Dictionary<object, Action>();
        
        private PlatformDispatcherTimer? _periodicUpdateTimer;
        private TimeSpan PeriodicProcessingTimespan { get; set; }

        /// <summary>
        /// Start the collator
        /// </summary>
        public void Start()
        {
            // With a WPF application present the timer ticks on the UI dispatcher; otherwise it
            // ticks on the dispatcher of the thread calling Start.
            var dispatcher = Application.Current != null ? PlatformDispatcher.UIDispatcher : PlatformDispatcher.Current;
            _periodicUpdateTimer = new PlatformDispatcherTimer(PeriodicProcessingTimespan, dispatcher,
                PlatformDispatcherPriority.Background,
                ProcessPeriodicPendingDataChanges);
            // Starting goes through the host so Start can be called off the host's thread.
            Host.BeginInvokeIfNecessary(() => _periodicUpdateTimer.Start(), nameof(Start));
        }

        /// <summary>
        /// Apply all the updates to the UI thread
        /// </summary>
        public void ProcessPendingDataChanges()
        {
            Dictionary<object, Action> actions;

            lock (_dictionaryLock)
            {
                // Swapping in a new dictionary under the lock lets the actions run outside the
                // lock, and actions added meanwhile fall into the next batch.
                actions = _actionDictionary;
                _actionDictionary = new Dictionary<object, Action>();
            }

            foreach (var action in actions.Values)
            {
                if (BackgroundPriority)
                {
                    // Queued rather than run, so these actions finish after this method has
                    // returned.
                    Host.BeginInvoke(AsyncTaskPriority.Background, action, nameof(ProcessPendingDataChanges));
                }
                else
                {
                    action();
                }
            }
        }

        /// <summary>
        /// Add unique action to the pending actions
        /// </summary>
        public void AddAction(object actionOwner, Action action)
        {
            lock (_dictionaryLock)
            {
                // Assignment replaces any pending action of the same owner: adding A then B for
                // one owner before a tick runs only B.
                _actionDictionary[actionOwner] = action;
            }
        }


        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Stop()
        {
            _periodicUpdateTimer?.Stop();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _periodicUpdateTimer?.Dispose();
            }
        }
        #endregion

        private void ProcessPeriodicPendingDataChanges(object sender, EventArgs eventArgs)
        {
            ProcessPendingDataChanges();
        }
    }
}
