/*
 * Mirrors changes on a running instrument into the Task definition bound to this envoy.
 * OnInstrumentCreated registers the service as state and attribute observer and caches the
 * instrument's configuration attribute, and OnInstrumentAboutToShutdown unregisters it. In
 * between, a configuration attribute change copies the configuration string into the task. Start
 * and stop set IsStopped when the instrument can save run state, and configuration or monitor-mode
 * updates copy the device list JSON. Each write goes through an ExecuteTransactionForTaskProperty
 * overload, which opens a transaction on the task only when the value differs.
 */
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    [ExportEnvoyServiceFactory(typeof(ITaskInstrumentObserverService))]
    [BindsToModelDefinitionType("NationalInstruments.InstrumentFramework.Document.SourceModel.Task")]
    internal sealed class TaskInstrumentObserverServiceFactory : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            return new TaskInstrumentObserverService();
        }

        private sealed class TaskInstrumentObserverService : EnvoyService, ITaskInstrumentObserverService
        {
            private IStringAttribute _configurationAttribute;

            /// <summary>
            /// Re-read on every access from the envoy's referenced definition, so it follows
            /// whatever definition the envoy points to at call time; the cast assumes that
            /// definition is a TaskDefinition.
            /// </summary>
            private TaskDefinition AssociatedTask => (TaskDefinition)AssociatedEnvoy.ReferenceDefinition;

            public void OnInstrumentCreated(IInstrument instrument)
            {
                Core.Log.Assert(0u, AssociatedTask != null,
                "TaskDefinition is expected to be loaded when instrument is created, but isn't.");

                instrument.AddStateObserver(this);
                instrument.AddAttributeObserver(this);
                // Cached so OnChangeAttributes can pick the configuration attribute out of a
                // changed set; until this runs the field is null.
                _configurationAttribute = instrument.Memento.Configuration;
            }

            public void OnInstrumentAboutToShutdown(IInstrument instrument)
            {
                // Unregisters in the reverse order of registration.
                instrument.RemoveAttributeObserver(this);
                instrument.RemoveStateObserver(this);
            }

            public void OnChangeAttributes(IInstrument instrument, IReadOnlyCollection<IAttribute> attributes)
            {
                // Reacts only when the cached configuration attribute is among the changed ones;
                // other attribute changes are ignored.
                if (attributes.Contains(_configurationAttribute))
                {
                    ExecuteTransactionForTaskProperty(nameof(AssociatedTask.Configuration), AssociatedTask.Configuration,
                        _configurationAttribute.CurrentValue, value => { AssociatedTask.Configuration = value; });
                }
            }

            /// <summary>
            /// Left empty, like the other handlers with no body: these notifications change no task
            /// property.
            /// </summary>
            public void OnStateTransitionStarted(IInstrument instrument, InstrumentState state)
            {
            }

            public void OnStateTransitionComplete(IInstrument instrument, InstrumentState state)
            {
            }

            public void OnInitialize(IInstrument instrument)
            {
            }

            public void OnClose(IInstrument instrument)
            {
            }

            public void OnStart(IInstrument instrument)
            {
                // Instruments that can't save run state leave IsStopped as it was.
                if (instrument.SupportsSavingRunState)
                {
                    ExecuteTransactionForTaskProperty(nameof(AssociatedTask.IsStopped), AssociatedTask.IsStopped, false,
                        value => { AssociatedTask.IsStopped = value; });
                }
            }

            public void OnStop(IInstrument instrument, bool goalStateIsStarted, bool previousStateIsStarted)
            {
                if (instrument.SupportsSavingRunState)
                {
                    ExecuteTransactionForTaskProperty(nameof(AssociatedTask.IsStopped), AssociatedTask.IsStopped, true,
                        value => { AssociatedTask.IsStopped = value; });
                }
            }

            public void OnQueryConfiguration(IInstrument instrument)
            {
            }

            public void OnUpdateConfiguration(IInstrument instrument)
            {
                // Same body as OnChangeMonitorMode: both copy the instrument's current device list
                // JSON into DeviceList.
                ExecuteTransactionForTaskProperty(nameof(AssociatedTask.DeviceList), AssociatedTask.DeviceList,
                    instrument.DeviceListInformation.JsonString, value => { AssociatedTask.DeviceList = value; });
            }

            public void OnChangeMonitorMode(IInstrument instrument, MonitorMode newMonitorMode)
            {
                ExecuteTransactionForTaskProperty(nameof(AssociatedTask.DeviceList), AssociatedTask.DeviceList,
                    instrument.DeviceListInformation.JsonString, value => { AssociatedTask.DeviceList = value; });
            }

            public void OnError(IInstrument instrument)
            {
            }

            public void OnShutdown(IInstrument instrument)
            {
            }

            private void ExecuteTransactionForTaskProperty(string property, string taskPropertyValue, string newValue, System.Action<string> setTaskPropertyValue)
            {
                // Equal values return without opening a transaction, so repeated notifications
                // with the same value cause no transaction.
                if (taskPropertyValue != newValue)
                {
                    // An unset value (null, empty or "{}") marks the write as initialization; e.g.
                    // DeviceList "{}" replaced by device JSON uses Initialization, while one
                    // device JSON replaced by another uses Other.
                    TransactionPurpose transactionPurpose = string.IsNullOrEmpty(taskPropertyValue) || taskPropertyValue.Equals("{}") ? TransactionPurpose.Initialization : TransactionPurpose.Other;

                    using (var transaction = AssociatedTask.TransactionManager.BeginTransaction(property, transactionPurpose))
                    {
                        // The setter runs before Commit so the change falls inside the transaction
                        // opened under this property name.
                        setTaskPropertyValue(newValue);
                        transaction.Commit();
                    }
                }
            }

            private void ExecuteTransactionForTaskProperty(string propertyName, bool taskPropertyValue, bool newValue, System.Action<bool> setTaskPropertyValue)
            {
                // Same pattern for flags, but always with purpose Other, since a bool has no unset
                // state.
                if (taskPropertyValue != newValue)
                {
                    using (var transaction = AssociatedTask.TransactionManager.BeginTransaction(propertyName, TransactionPurpose.Other))
                    {
                        setTaskPropertyValue(newValue);
                        transaction.Commit();
                    }
                }
            }
        }
    }
}
