/*
 * Checks the path from a task definition to a running, recording instrument. Each test has its own
 * composed host with the AnalogInput driver factory below, and an in-memory DataLogIOProvider,
 * handed to the container through a DataIOHelper, receives whatever a recording writes. The
 * helpers build a task referenced by a Voltage.task envoy, a TaskInstrumentManager over a
 * two-entry discovery catalog, and one-channel waveform batches. Recorded reads back the single
 * logged session as (channel, sample count, first write). The tests cover the task transaction and
 * its undo, CSV capture, recording with the document lock, timed recordings, data-limit warnings
 * and attribute undo/redo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using NationalInstruments.Core;
using NationalInstruments.DataManagement.Design;
using NationalInstruments.DataManagement.IO;
using NationalInstruments.DataTypes;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.InstrumentFramework.DataCapture;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SystemManagement;
using Xunit;

namespace NationalInstruments.InstrumentFramework.Document.Plugin.Tests
{
    public class RunAndRecordTests
    {
        /// <summary>
        /// This name must match the driver factory's InstrumentName metadata and the catalog's Dev1
        /// entry. Otherwise the task finds no driver and Dev1 is not offered to it.
        /// </summary>
        private const string AnalogInput = "NationalInstruments.InstrumentFramework.AnalogInput";

        private readonly Composition.CompositionHost host = TestHost.Compose(typeof(AnalogInputDriverFactory));
        /// <summary>
        /// A fresh log per test instance, so Recorded's Single() sees only the session opened by
        /// the current test.
        /// </summary>
        private readonly DataLogIOProvider log = new DataLogIOProvider();

        public RunAndRecordTests()
        {
            // Exported before any test runs, so recorders composed from this host write their
            // records into log.
            host.Container.ComposeExportedValue(new DataIOHelper(log));
        }

        /// <summary>
        /// Gives the task a referencing envoy, then sets instrument, driver and an empty
        /// configuration. After undoing every later change, the first test expects this state:
        /// "{}", no device list, not stopped.
        /// </summary>
        private TaskDefinition NewTask(string driverName)
        {
            var task = TaskDefinition.Create(ElementCreateInfo.ForNew);
            // The envoy object is discarded. Only the link it sets through ReferenceDefinition
            // matters.
            _ = new Envoy(host, new QualifiedName("Voltage.task"), TaskDefinition.DefinitionType) { ReferenceDefinition = task };
            task.InstrumentName = AnalogInput;
            task.DriverName = driverName;
            task.Configuration = "{}";
            return task;
        }

        /// <summary>
        /// The catalog holds Dev1 for AnalogInput and Scope1 for another instrument. The first test
        /// expects only Dev1 to reach the task's device list.
        /// </summary>
        private TaskInstrumentManager CreateInstrument(TaskDefinition task, UnifiedDeviceManager devices)
        {
            var instrumentManager = new InstrumentManager();
            // Fills the manager's imports from the host, which brings in the test driver factory
            // exported there.
            host.SatisfyImportsOnce(instrumentManager);
            var catalog = new DiscoveryCatalog { Hardware = { new HardwareInformation("Dev1", null, AnalogInput), new HardwareInformation("Scope1", null, "Scope") } };
            return new TaskInstrumentManager(null, null, catalog, task, instrumentManager, devices, null);
        }

        /// <summary>
        /// One analog-waveform channel, ai0, on Dev1. Only the throughput varies between tests.
        /// </summary>
        private static Instrument NewInstrument(double throughput) =>
            new Instrument("{}", "Dev1", true, true, throughput, new[] { new DataInformation("ai0", new AnalogWaveform<double>(0).GetNIType()) });

        /// <summary>A batch of one channel: its samples 1 ms apart.</summary>
        private static AnalogWaveform<double>[] Batch(params double[] samples)
        {
            var waveform = AnalogWaveform<double>.FromArray1D(samples);
            // With 1 ms spacing, a batch of n samples spans n ms. The timed test's 250 counts on
            // this: 100 + 100 + 50 samples.
            waveform.PrecisionTiming = PrecisionWaveformTiming.CreateWithRegularInterval(PrecisionTimeSpan.FromSeconds(0.001));
            return new[] { waveform };
        }

        /// <summary>
        /// Single() needs exactly one session. The cast needs every record to hold a double
        /// waveform.
        /// </summary>
        private IEnumerable<(string Channel, int Samples, bool FirstWrite)> Recorded() =>
            log.Sessions.Single().Records.Select(r => (r.DataName, ((AnalogWaveform<double>)r.Data).SampleCount, r.FirstWrite));

        [Fact]
        public void TheInstrumentWritesTheTasksFieldsInOneTransactionThenKeepsThemInStepUntilShutdown()
        {
            var task = NewTask("DAQmx");
            var devices = new UnifiedDeviceManager();

            var manager = CreateInstrument(task, devices);
            var instrument = (Instrument)manager.Instrument;

            // Right after creation, the driver's configuration, the device list Dev1 and the
            // stopped flag are already in the task.
            Assert.Equal(("{\"Rate\":1000}", "Dev1", true), (task.Configuration, task.DeviceList, task.IsStopped));
            Assert.Equal(new[] { "Dev1" }, ((DeviceManager)instrument.DeviceManager).DeviceNames);
            // The manager is both the instrument's task-name provider and the only observer
            // registered on the device manager.
            Assert.Equal(new object[] { manager, manager }, new object[] { instrument.TaskNameProvider, devices.Observers.Single() });
            // A rename of Dev1 to Dev3 sent through that observer must reach the instrument's
            // device manager.
            devices.Observers.Single().OnRenameDevices(new[] { new DeviceDescriptor("Dev3") }, new[] { "Dev1" }, new[] { "Dev3" });
            Assert.Equal(new[] { "Dev3" }, ((DeviceManager)instrument.DeviceManager).DeviceNames);
            // Start, the configuration change and the device update each write to the task, so
            // each one needs its own undo.
            instrument.Start();
            instrument.ChangeConfiguration("{\"Rate\":10}");
            instrument.UpdateDevices("Dev1,Dev2");
            Assert.Equal(("{\"Rate\":10}", "Dev1,Dev2", false), (task.Configuration, task.DeviceList, task.IsStopped));
            // Three undos take back the three run-time writes. The single fourth undo below then
            // removes all the creation fields at once, which shows they were one transaction.
            task.TransactionManager.Undo();
            task.TransactionManager.Undo();
            task.TransactionManager.Undo();
            Assert.Equal(("{\"Rate\":1000}", "Dev1", true), (task.Configuration, task.DeviceList, task.IsStopped));
            task.TransactionManager.Undo();
            Assert.Equal(("{}", null, false), (task.Configuration, task.DeviceList, task.IsStopped));

            // After Dispose the instrument is shut down and the observer is unregistered. The
            // later configuration change leaves the task at "{}".
            manager.Dispose();
            instrument.ChangeConfiguration("{\"Rate\":1}");
            Assert.Equal(("{}", true, 0), (task.Configuration, instrument.IsShutDown, devices.Observers.Count));
        }

        [Fact]
        public void ATaskWhoseDriverIsMissingFailsWithTheErrorTheTaskDocumentCatches()
        {
            var task = NewTask("Missing driver");

            // "Missing driver" matches no exported factory, so creating the instrument throws
            // instead of returning a manager.
            Assert.Throws<MissingDriverFactoryException>(() => CreateInstrument(task, new UnifiedDeviceManager()));
        }

        [Fact]
        public void ACaptureWritesTheLatestSamplesOfEachChannelInAColumnToTheFileThePreferencesName()
        {
            var type = new AnalogWaveform<double>(0).GetNIType();
            var instrument = new Instrument("{}", "Dev1", false, true, 0, new[] { new DataInformation("ai0", type), new DataInformation("ai1", type) });
            instrument.Name.CurrentValue = "Voltage";
            // This ai0 batch of 9s is replaced by the next acquisition, so no 9 reaches the file.
            instrument.Acquire(new[] { "ai0" }, Batch(9, 9, 9));
            // ai0 receives [1, 2] and ai1 receives [3], in the order the channel names are given.
            instrument.Acquire(new[] { "ai0", "ai1" }, Batch(1, 2).Concat(Batch(3)));
            // A random directory under the temp path keeps the CSV of one run apart from others.
            var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

            // Wait blocks until the asynchronous capture ends, so the file exists before it is
            // read.
            DataCaptureUtilities.CreateDataCapture(null, null, "Bench", new[] { DataCaptureUtilities.CreateCsvDataCaptureWorkProvider(directory, "Bench") })
                .CaptureDataAsync(new[] { instrument }).Wait();

            // The file has a header of channel names and one column per channel. ai1 has a single
            // sample, so its second cell is empty ("2,"). The file name joins the capture name
            // Bench and the instrument Name Voltage.
            Assert.Equal(new[] { "ai0,ai1", "1,3", "2," }, File.ReadAllLines(Path.Combine(directory, "Bench Voltage.csv")));
        }

        [Fact]
        public void RecordingAStoppedTaskStartsItLockedAndItsStopEndsTheRecording()
        {
            // The lock service comes from a separate envoy with the task's name and type. The
            // state observer reaches it only through the delegate below.
            var lockService = new Envoy(host, new QualifiedName("Voltage.task"), TaskDefinition.DefinitionType).QueryService<TaskLockDocumentService>().Single();
            var instrument = NewInstrument(0.5);
            var stateObserver = new TaskDocumentInstrumentStateObserver(() => lockService) { ReadyForUIUpdates = true };
            var recorderEvents = new RecorderEvents(stateObserver);
            // instrument.Start is handed to the provider as the action that starts a stopped
            // instrument; the instrument here starts stopped.
            var provider = new TaskDataRecordingProvider(instrument, host, recorderEvents, instrument.Start);
            // The wiring forms a loop. The recorder events feed the observer, the observer knows
            // the provider, and the instrument reports state changes to the observer.
            stateObserver.TaskDataRecordingProvider = provider;
            instrument.AddStateObserver(stateObserver);
            string completed = null;

            // Recording starts the instrument, locks the task document and sets the status to
            // Recording.
            provider.StartRecording("capture.tdms", "Voltage", PrecisionDateTime.Now, path => completed = path);
            Assert.Equal((false, true, true, Strings.Recording), (instrument.IsStopped, lockService.IsLocked, provider.IsRecording, stateObserver.EditorStatus));
            instrument.Acquire(new[] { "ai0" }, Batch(1, 2, 3));
            instrument.Acquire(new[] { "ai0" }, Batch(4, 5));
            // Stopping the instrument ends the recording: the lock is released, the status clears,
            // the callback receives the path, and the observer sees start then stop.
            instrument.Stop();

            Assert.Equal((false, false, "capture.tdms", string.Empty), (lockService.IsLocked, provider.IsRecording, completed, stateObserver.EditorStatus));
            // Each Acquire becomes one record: 3 samples flagged as the first write, then 2 not
            // flagged.
            Assert.Equal(new[] { ("ai0", 3, true), ("ai0", 2, false) }, Recorded());
            Assert.Equal(new[] { "start", "stop" }, recorderEvents.Events);
        }

        [Fact]
        public void WithNoLockServiceTheStatusReadsAsUnlocked()
        {
            // With the delegate returning null, a status update must still work and read as
            // unlocked, an empty status.
            var stateObserver = new TaskDocumentInstrumentStateObserver(() => null) { ReadyForUIUpdates = true };

            stateObserver.UpdateToolbarButtonsAndStatus();

            Assert.Equal(string.Empty, stateObserver.EditorStatus);
        }

        [Fact]
        public void ATimedRecordingKeepsTheSamplesWithinItsDurationAndThenStops()
        {
            var instrument = NewInstrument(0.5);
            var recorder = new TaskRecorder(instrument, host);
            var status = (RecordingManager)recorder.RecordingStatus;
            status.Mode = RecordingMode.Timed;
            // 250 with 1 ms samples allows 250 samples. Four batches of 100 record 100, 100 and
            // the first 50; the recording then stops, so the fourth batch writes nothing.
            status.Duration = 250;
            string completed = null;

            recorder.StartRecording("timed.tdms", "Voltage", PrecisionDateTime.Now, path => completed = path);
            for (var i = 0; i < 4; i++)
            {
                instrument.Acquire(new[] { "ai0" }, Batch(new double[100]));
            }

            Assert.Equal(new[] { ("ai0", 100, true), ("ai0", 100, false), ("ai0", 50, false) }, Recorded());
            Assert.Equal((false, "timed.tdms"), (recorder.IsRecording, completed));
        }

        /// <summary>
        /// Throughput 300 must warn exactly once across two acquisitions, and 200 not at all. The
        /// warning text names the file being recorded.
        /// </summary>
        [Theory]
        [InlineData(300, 1)]
        [InlineData(200, 0)]
        public void ATimedRecordingThatWouldPassTheDataLimitWarnsOnce(double throughput, int warnings)
        {
            var instrument = NewInstrument(throughput);
            var recorder = new TaskRecorder(instrument, host);
            ((RecordingManager)recorder.RecordingStatus).Mode = RecordingMode.Timed;

            recorder.StartRecording("long.tdms", "Voltage", PrecisionDateTime.Now, null);
            // Lets at least a millisecond pass after the start before any data arrives.
            Thread.Sleep(1);
            instrument.Acquire(new[] { "ai0" }, Batch(1));
            instrument.Acquire(new[] { "ai0" }, Batch(2));

            Assert.Equal(warnings, instrument.Notifications.Count);
            Assert.All(instrument.Notifications, n => Assert.Equal((Strings.ExceedsDataLimitNotificationTitle, string.Format(Strings.ExceedsDataLimitNotificationDescription, "long.tdms")), (n.Title, n.Description)));
        }

        [Fact]
        public void TheMediatorWritesViewModelEditsToTheTaskAndUndoneEditsBack()
        {
            var task = NewTask("DAQmx");
            var viewModel = new InstrumentViewModel();
            var mediator = new TaskMediator(task);
            // The device list is set in a non-dirtying transaction, so the task starts clean
            // before the view model edits.
            using (var transaction = task.TransactionManager.BeginTransaction("devices", TransactionPurpose.NonDirtying))
            {
                task.DeviceList = "Dev1";
                transaction.Commit();
            }
            mediator.UpdateInstrumentViewModel(viewModel);

            // View-model edits go straight into the task. The first leaves IsDirty false and the
            // second sets it true.
            viewModel.Configuration = "{\"Rate\":5}";
            Assert.Equal(("{\"Rate\":5}", false), (task.Configuration, task.TransactionManager.IsDirty));
            viewModel.Configuration = "{\"Rate\":6}";
            Assert.Equal(("{\"Rate\":6}", true), (task.Configuration, task.TransactionManager.IsDirty));
            // Undoing the second edit puts Rate 5 back in the task, and the mediator writes it
            // back into the view model.
            task.TransactionManager.Undo();

            Assert.Equal(("{\"Rate\":5}", "{\"Rate\":5}"), (task.Configuration, viewModel.Configuration));
        }

        [Fact]
        public void UndoThenRedoOnTheUnifiedTaskRestoresEachStateAndANewEditDropsWhatWasUndone()
        {
            var undoRedo = UndoRedo.GetUndoRedoService(new Envoy(host, new QualifiedName("Bench.sfp"), UnifiedTask.DefinitionType));
            var range = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.AutomaticallyApplied, new HelpSource(null, "Range"), "10 V");
            var told = new AttributeChanges();
            var strategy = new Converters.AttributeImmediateUpdateStrategy(told);
            // Applies the value through the strategy, which reports it to told. It then pushes
            // redo and undo actions that capture the new and old values.
            void Edit(string value)
            {
                var old = range.CurrentValue;
                strategy.Update(range, value);
                undoRedo.AddToUndoStack(strategy, range, new UpdateAction(() => range.CurrentValue = value), new UpdateAction(() => range.CurrentValue = old));
            }

            Edit("1 V");
            Edit("100 mV");
            var states = new List<string>();
            // The third Undo finds the stack empty and leaves 10 V. The two Redos replay 1 V and
            // then 100 mV.
            foreach (var step in new Action[] { undoRedo.Undo, undoRedo.Undo, undoRedo.Undo, undoRedo.Redo, undoRedo.Redo })
            {
                step();
                states.Add(range.CurrentValue);
            }
            undoRedo.Undo();
            // A new edit after an undo drops the redo entry, so CanRedo is false afterwards.
            Edit("5 V");
            // Undo called from another thread is expected to change nothing: the value stays 5 V
            // and undo stays available.
            var otherThread = new Thread(undoRedo.Undo);
            otherThread.Start();
            otherThread.Join();

            Assert.Equal(new[] { "1 V", "10 V", "10 V", "1 V", "100 mV" }, states);
            Assert.Equal(("5 V", true, false), (range.CurrentValue, undoRedo.CanUndo, undoRedo.CanRedo));
            // told grows by one value per applied edit, undo or redo. The empty-stack Undo adds
            // nothing, which is why only eight values appear.
            Assert.Equal(new[] { "1 V", "100 mV", "1 V", "10 V", "1 V", "100 mV", "1 V", "5 V" }, told.Values);
        }

        /// <summary>A DAQmx driver whose instruments start stopped, on the devices given, with the configuration they settle on.</summary>
        [Export(typeof(IDriverFactory))]
        [ExportMetadata(nameof(IDriverFactoryInformation.InstrumentName), AnalogInput)]
        [ExportMetadata(nameof(IDriverFactoryInformation.DriverName), "DAQmx")]
        public sealed class AnalogInputDriverFactory : IDriverFactory
        {
            public INameValidator CreateNameValidator() => null;

            public IDriverDeployment CreateDriverDeployment() => null;

            public IInstrument CreateInstrument(InstrumentManagerCreateParameters parameters)
            {
                // The device list is the comma-joined device names. With the test catalog only
                // Dev1 arrives, giving "Dev1", and the same devices go to the instrument's device
                // manager.
                var instrument = new Instrument("{\"Rate\":1000}", string.Join(",", parameters.Devices.Select(d => d.DeviceName)), true, true, 1, Enumerable.Empty<DataInformation>());
                instrument.DeviceManager.AddDevices(parameters.Devices);
                return instrument;
            }
        }

        /// <summary>Tells the state observer of the recorder's start and stop, as the task's document does.</summary>
        private sealed class RecorderEvents : ITaskRecorderObserver
        {
            private readonly TaskDocumentInstrumentStateObserver stateObserver;

            public RecorderEvents(TaskDocumentInstrumentStateObserver stateObserver)
            {
                this.stateObserver = stateObserver;
            }

            public List<string> Events { get; } = new List<string>();

            public void OnStartRecording(TaskRecorder taskRecorder)
            {
                Events.Add("start");
                // Forwards with a null recorder; the observer's later state is what the recording
                // test checks.
                stateObserver.OnStartRecording(null);
            }

            public void OnStopRecording(TaskRecorder taskRecorder)
            {
                Events.Add("stop");
                stateObserver.OnStopRecording(null);
            }
        }

        private sealed class AttributeChanges : IAttributeObserver
        {
            /// <summary>
            /// Every string attribute's value in each change notification, in order, as the
            /// undo/redo history.
            /// </summary>
            public List<string> Values { get; } = new List<string>();

            public void OnChangeAttributes(IAttributeUpdater sender, IReadOnlyCollection<IAttribute> changedAttributes) =>
                Values.AddRange(changedAttributes.OfType<IStringAttribute>().Select(a => a.CurrentValue));
        }
    }
}
