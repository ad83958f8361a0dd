/*
 * Creates and owns one instrument for a task. The constructor gathers device creation information
 * from the discovered hardware, chooses a usage logger, and asks the instrument manager to create
 * the instrument, passing itself as both observer and query service. The success callback writes
 * the instrument's names, configuration, device list and stopped flag back to the task in one
 * transaction. It then subscribes to device discovery, so added, renamed and removed devices reach
 * the instrument's device manager. Disposal reverses those steps and shuts the instrument down,
 * but only after a successful creation.
 */
using NationalInstruments.Core;
using NationalInstruments.DataManagement;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.SourceModel;
using NationalInstruments.SystemManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    internal sealed class TaskInstrumentManager : Disposable, ITaskNameProvider, ICreateInstrumentObserver, IUnifiedDeviceDiscoveryObserver, IQueryService
    {
        private readonly UnifiedDeviceManager _unifiedDeviceManager;
        /// <summary>
        /// Set only in OnCreateInstrumentSuccess and cleared to null on dispose.
        /// </summary>
        private IInstrument _instrument;

        public TaskInstrumentManager(IWorkSequencer workSequencer, IPollTimer pollTimer, IDiscoveryCatalog discoveryCatalog, TaskDefinition task, IInstrumentManager instrumentManager, UnifiedDeviceManager unifiedDeviceManager, IPinMapService pinMapService)
        {
            Task = task;
            _unifiedDeviceManager = unifiedDeviceManager;
            PinMapService = pinMapService;
            // Runs last, so Task, _unifiedDeviceManager and PinMapService are already set if the
            // manager calls back during creation.
            CreateInstrument(discoveryCatalog, task, instrumentManager, workSequencer, pollTimer);
        }

        public ICeipLogger Logger { get; private set; }

        public IPinMapService PinMapService { get; }

        public IInstrument Instrument
        {
            get
            {
                // Reading before a success callback, or after an error callback, throws
                // InvalidOperationException.
                if (IsInstrumentCreationSuccessful == false)
                {
                    throw new InvalidOperationException();
                }

                return _instrument;
            }

            private set => _instrument = value;
        }

        public TaskDefinition Task { get; }

        public string TaskName => Task.TaskName;

        public bool IsInstrumentCreationSuccessful { get; private set; }

        public void OnAddDevices(IReadOnlyList<IDeviceDescriptor> addedDevices)
        {
            // Each descriptor contributes its first creation information, and AddDevices consumes
            // this lazy sequence.
            var deviceCreationInformationList = addedDevices.Select(deviceDescriptor => deviceDescriptor.FirstDeviceCreationInformation);
            Instrument.DeviceManager.AddDevices(deviceCreationInformationList);
        }

        public void OnRenameDevices(IReadOnlyList<IDeviceDescriptor> renamedDevices, IReadOnlyList<string> originalNames, IReadOnlyList<string> newNames)
        {
            var deviceRenameInformationList =
                renamedDevices.Select(deviceDescriptor =>
                {
                    var creationInformation = deviceDescriptor.FirstDeviceCreationInformation;
                    // Passes the device as it is now with the name it had before the rename.
                    return new DeviceRenameInformation((DeviceCreationInformation)creationInformation, originalNames[newNames.IndexOf(creationInformation.DeviceName)]);
                });
            Instrument.DeviceManager.RenameDevices(deviceRenameInformationList);
        }

        public void OnRemoveDevices(IReadOnlyList<IDeviceDescriptor> removedDevices)
        {
            var deviceCreationInformationList = removedDevices.Select(deviceDescriptor => deviceDescriptor.FirstDeviceCreationInformation);
            Instrument.DeviceManager.RemoveDevices(deviceCreationInformationList);
        }

        public void OnUpdateDevices(IReadOnlyList<IDeviceDescriptor> updatedDevices)
        {
        }

        public void OnCreateInstrumentSuccess(IInstrumentManager manager, IInstrument instrument, string instrumentName, string driverName, string configuration, string deviceList, bool isStopped)
        {
            // The success flag is set before the task is written, while the instrument itself is
            // stored only after the commit.
            IsInstrumentCreationSuccessful = true;
            // All five task properties change inside one committed transaction.
            using (var activeTransaction = Task.TransactionManager.BeginTransaction("Initializing task from OnCreateInstrumentSuccess", TransactionPurpose.Other))
            {
                Task.InstrumentName = instrumentName;
                Task.DriverName = driverName;
                Task.Configuration = configuration;
                Task.DeviceList = deviceList;
                Task.IsStopped = isStopped;
                activeTransaction.Commit();
            }

            Instrument = instrument;

            Instrument.TaskNameProvider = this;
            // Discovery events are subscribed only after success; DisposeManagedResources removes
            // the subscription.
            _unifiedDeviceManager.AddObserver(this);

            // Single throws unless the envoy provides exactly one instrument observer service.
            Task.ReferencingEnvoy.QueryService<ITaskInstrumentObserverService>().Single().OnInstrumentCreated(instrument);
        }

        public void OnCreateInstrumentError(IInstrumentManager manager)
        {
            IsInstrumentCreationSuccessful = false;
        }

        /// <summary>
        /// The logger and pin map service are returned for their exact types; for any other T it
        /// returns this manager cast to T, which is null when the manager is not that type.
        /// </summary>
        public QueryResult<T> QueryService<T>() where T : class =>
            typeof(T) == typeof(ICeipLogger)
                ? new QueryResult<T>(Logger as T)
                : typeof(T) == typeof(IPinMapService)
                    ? new QueryResult<T>(PinMapService as T)
                    : new QueryResult<T>(this as T);

        protected override void DisposeManagedResources()
        {
            // A failed creation has no instrument, observer registration or subscription to undo.
            if (IsInstrumentCreationSuccessful)
            {
                // Observers hear about the shutdown before the instrument is detached and shut
                // down.
                Task.ReferencingEnvoy.QueryService<ITaskInstrumentObserverService>().Single().OnInstrumentAboutToShutdown(Instrument);
                _unifiedDeviceManager.RemoveObserver(this);
                Instrument.TaskNameProvider = null;
                Instrument.Shutdown();
                Instrument = null;
            }

            base.DisposeManagedResources();
        }

        private void CreateInstrument(IDiscoveryCatalog catalog, ITask task, IInstrumentManager instrumentManager, IWorkSequencer workSequencer, IPollTimer pollTimer)
        {
            var hardware = catalog.Hardware;
            var deviceCreationInformationList = new List<IDeviceCreationInformation>();
            foreach (var hardwareInfo in hardware)
            {
                var deviceServerIdentifier = GrpcDeviceServerIdentifier.FromDevice(hardwareInfo);
                // Only hardware that yields creation information for the supported SFP types is
                // included; other entries are skipped.
                if (hardwareInfo.TryGetDeviceCreationInformation(deviceServerIdentifier, instrumentManager.GetSupportedSfpTypes(), out IDeviceCreationInformation deviceInfo))
                {
                    deviceCreationInformationList.Add(deviceInfo);
                }
            }

            // A null configuration is passed on as an empty string.
            var configuration = task.Configuration ?? string.Empty;

            var factoryInformation = instrumentManager.GetInstrumentFactoryInformation(task.InstrumentName);
            // The logger is chosen before CreateInstrument, so it exists even when creation fails,
            // and TaskDocument takes it in either case.
            if (factoryInformation.EnableUsageLogger)
            {
                Logger = new CeipLogger(task.InstrumentName);
            }
            else
            {
                Logger = NullLogger.Instance;
            }

            // Both task and Task refer to the definition given to the constructor.
            instrumentManager.CreateInstrument(new InstrumentManagerCreateParameters(
                task.InstrumentName,
                task.DriverName,
                deviceCreationInformationList,
                task.StartupDevices,
                configuration,
                task.DeviceList,
                task.IsStopped,
                observer: this,
                workSequencer,
                queryService: this,
                pollTimer,
                Task));
        }
    }
}
