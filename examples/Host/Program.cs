// A short host: does the desktop shell's part for the plug-in and drives its jobs on the files given.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using NationalInstruments;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataManagement.Design;
using NationalInstruments.DataManagement.IO;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.FeatureToggles;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.SystemManagement;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The host composes the plug-in, its own instrument plug-ins and its TestStand launcher, but no part that carries a
            // LicenseIdentifier.
            var host = new CompositionHost(new FilteredCatalog(new TypeCatalog(LoadableTypes(typeof(PluginCommandLineParser).Assembly)
                    .Concat(InstrumentPlugins.Types).Concat(new[] { typeof(NationalInstruments.InstrumentFramework.TestStandIntegration.TestStandApplicationLauncher) })),
                part => !part.Metadata.ContainsKey("LicenseIdentifier")));
            host.Container.ComposeExportedValue<IApplicationFeatureSet>(
                new ApplicationFeatureSet(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)));
            // The driver plug-ins the host has: a plain one for each driver of the sample tasks.
            ComposeDriver(host, "NationalInstruments.InstrumentFramework.AnalogInput", "DAQmx", "nidaqmx-tasks.dll");
            ComposeDriver(host, "NationalInstruments.InstrumentFramework.Dmm", "niDMM", "nidmm-tasks.dll");
            ComposeDriver(host, "NationalInstruments.InstrumentFramework.Scope", "niScope", "niscope-tasks.dll");
            Console.WriteLine($"Composed {host.Container.Catalog.Parts.Count()} plug-in parts.");
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Host.exe config FILE.json | open FILE | layout FILE.sfp | task FILE | compile FILE | run FILE.task SAMPLES [MILLISECONDS] | undo FILE.sfp | preferences DIRECTORY | pinmap DEFAULT.pinmapxml [-pinMap FILE.pinmapxml] | newpinmap DIRECTORY | new OUT.sfp [NAME:INSTRUMENT ...] | document FILE.sfp DIRECTORY");
                return 2;
            }
            // A mistake in what the host is given (a file it cannot read, an instrument it does not have, ...) ends it with
            // the error in one line.
            try
            {
                switch (args[0])
                {
                    case "config":
                        PrintConfiguration(File.ReadAllText(args[1]));
                        return 0;
                    case "open":
                        Console.WriteLine(Open(host, args[1]));
                        return 0;
                    case "layout":
                        PrintLayouts(host, args[1]);
                        return 0;
                    case "task":
                        PrintTasks(host, args[1]);
                        return 0;
                    case "compile":
                        PrintCompiledTasks(host, args[1]);
                        return 0;
                    case "run" when args.Length > 2:
                        RunTask(host, args[1], args[2], args.Length > 3 ? double.Parse(args[3], CultureInfo.InvariantCulture) : (double?)null);
                        return 0;
                    case "undo":
                        UndoLayoutChange(host, args[1]);
                        return 0;
                    case "preferences":
                        PrintPreferences(host, args[1]);
                        return 0;
                    case "pinmap":
                        PrintProjectWithDefaultPinMap(host, args[1], new CommandLineArguments(args.Skip(2).ToList()));
                        return 0;
                    case "newpinmap":
                        PrintNewPinMap(host, args[1]);
                        return 0;
                    case "new":
                        PrintNewUnifiedTask(host, args[1], args.Skip(2).ToList());
                        return 0;
                    case "document" when args.Length > 2:
                        OpenUnifiedTaskFromStream(host, args[1], args[2]);
                        return 0;
                    default:
                        Console.WriteLine($"unknown command {args[0]}");
                        return 2;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"error: {e.GetBaseException().Message}");
                return 1;
            }
        }

        /// <summary>
        /// The plug-in's types that load here and whose members MEF can read: under Mono the WPF ones do not (nor do
        /// members that name a WPF type, such as a method taking WPF input bindings or a field holding a WPF element).
        /// </summary>
        private static Type[] LoadableTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types.Where(MembersLoad).ToArray();
        }

        private static bool MembersLoad(Type type)
        {
            try
            {
                type.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .ToList().ForEach(m => { m.IsDefined(typeof(ExportAttribute), false); (m as FieldInfo)?.FieldType.ToString(); });
                type.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                return true;
            }
            catch (Exception e) when (e is FileNotFoundException || e is TypeLoadException)
            {
                return false;
            }
        }

        /// <summary>The host's document load: reads the saved file and brings it to the current format.</summary>
        private static XElement Open(CompositionHost host, string path)
        {
            return SourceFile.Upgrade(XElement.Load(path), host.Container.GetExportedValues<NamespaceSchema>());
        }

        /// <summary>Adds a driver plug-in's factory to the container, exported with the instrument and driver it serves.</summary>
        private static void ComposeDriver(CompositionHost host, string instrumentName, string driverName, string libraryPath)
        {
            var metadata = new Dictionary<string, object>
            {
                [CompositionConstants.ExportTypeIdentityMetadataName] = AttributedModelServices.GetTypeIdentity(typeof(IDriverFactory)),
                [nameof(IDriverFactoryInformation.InstrumentName)] = instrumentName,
                [nameof(IDriverFactoryInformation.DriverName)] = driverName,
            };
            var batch = new CompositionBatch();
            batch.AddExport(new Export(AttributedModelServices.GetContractName(typeof(IDriverFactory)), metadata, () => new DriverPlugin(libraryPath)));
            host.Container.Compose(batch);
        }

        /// <summary>
        /// The host's load of task definitions: the Task of a .task file, or each Task a .sfp embeds, is parsed and put
        /// in an envoy of its own.
        /// </summary>
        private static IEnumerable<Envoy> LoadTasks(CompositionHost host, string path)
        {
            var schemas = host.Container.GetExportedValues<NamespaceSchema>().ToList();
            var file = Open(host, path);
            var taskElement = XName.Get(TaskDefinition.ElementName, NationalInstruments.InstrumentFramework.Document.SourceModel.Constants.Namespace);
            var taskFiles = file.Element(taskElement) != null
                ? new[] { (Name: Path.GetFileName(path), File: file) }
                : file.Descendants(taskElement).Select(t => (Name: (string)t.Attribute("Name"), File: new XElement(file.Name, file.Elements(SourceFile.NamespaceEntry), t))).ToArray();
            foreach (var taskFile in taskFiles)
            {
                foreach (var task in SourceFile.Parse(taskFile.File, schemas, taskFile.Name).OfType<TaskDefinition>())
                {
                    yield return new Envoy(host, new QualifiedName(taskFile.Name), task.ModelDefinitionType) { ReferenceDefinition = task };
                }
            }
        }

        /// <summary>
        /// The host's load of a unified task file: each UnifiedTask is parsed, and after the parse it reads its layout and
        /// pin-aware information from the JSON it holds.
        /// </summary>
        private static void PrintLayouts(CompositionHost host, string path)
        {
            var schemas = host.Container.GetExportedValues<NamespaceSchema>().ToList();
            foreach (var unifiedTask in SourceFile.Parse(Open(host, path), schemas, Path.GetFileName(path)).OfType<UnifiedTask>())
            {
                PrintLayout(unifiedTask);
            }
        }

        private static void PrintLayout(UnifiedTask unifiedTask)
        {
            var layout = unifiedTask.UnifiedTaskLayoutInformation;
            Console.WriteLine($"Unified task {unifiedTask.Name}");
            Console.WriteLine($"  layout: {layout.Sections.Count} section(s){(layout.CreatedFromIncompatiblePersistenceFormat ? ", of a newer format: not read" : "")}");
            foreach (var section in layout.Sections)
            {
                Console.WriteLine($"    section {section.PanelPresentation}: {section.Columns.Count} column(s)");
                foreach (var column in section.Columns)
                {
                    Console.WriteLine($"      column {column.Index}: {column.Containers.Count} container(s)");
                    foreach (var container in column.Containers)
                    {
                        Console.WriteLine($"        container {container.Index} \"{container.Name}\" ({container.Type}, {container.ModelDefinitionType}): {container.PanelPresentation}, {container.LayoutAssignmentState}, {container.PickerLayoutInformations.Count} panel(s)");
                        foreach (var panel in container.PickerLayoutInformations)
                        {
                            Console.WriteLine($"          panel {panel.Index} \"{panel.Name}\" {panel.PanelType} in {panel.ParentOrGroupName} #{panel.IdentificationNumber}: {panel.LayoutAssignmentState}");
                        }
                    }
                }
            }
            var pinAware = unifiedTask.UnifiedTaskPinAwareInformation;
            Console.WriteLine($"  pin-aware information: selected sites {List(pinAware.SelectedSites, ", ")}{(pinAware.CreatedFromIncompatiblePersistenceFormat ? ", of a newer format" : "")}");
            Console.WriteLine($"    {pinAware.JsonString}");
        }

        /// <summary>
        /// Creates a new unified task through the exported document type of .sfp files, the device manager listing the
        /// devices given, and prints it; saves it to the path and loads it back as the host does, and prints it again.
        /// </summary>
        private static void PrintNewUnifiedTask(CompositionHost host, string path, IList<string> devices)
        {
            InstrumentPlugins.ComposeHardware(host, devices);
            var documentType = (EnvoyManagerDocumentType)host.Container.GetExports<IDocumentType, IDictionary<string, object>>()
                .Single(type => (string)type.Metadata["FileExtension"] == UnifiedTask.FileExtension).Value;
            Envoy envoy;
            using (var file = documentType.AddNewEnvoy(null, EnvoyCreateInfo.CreateForNew(UnifiedTask.DefinitionType, Path.GetFileName(path))))
            {
                envoy = file.Envoy;
            }
            Console.WriteLine($"New unified task with the devices {List(devices, ", ")}:");
            PrintUnifiedTask(envoy);
            var service = ReferencedFileServiceHelpers.GetReferencedFileService(envoy);
            service.StoragePath = Path.GetFullPath(path);
            service.SaveAsync().Wait();
            Console.WriteLine($"Saved {service.StoragePath}:");
            Console.WriteLine(envoy.GetDocumentAsString());
            var reopened = new Envoy(host, new QualifiedName(Path.GetFileName(path)), UnifiedTask.DefinitionType);
            service = ReferencedFileServiceHelpers.GetReferencedFileService(reopened);
            service.StoragePath = Path.GetFullPath(path);
            service.LoadAsync().Wait();
            Console.WriteLine("Reopened:");
            PrintUnifiedTask(reopened);
        }

        /// <summary>
        /// Opens a .sfp in the stand-in shell as the plug-in's shell utilities do from a stream: a new project in DIRECTORY
        /// gets the file, which is loaded, its document bound with every embedded task stopped, then edited. The unified
        /// task's editor document cannot be made under Mono (its constructor makes WPF key bindings and command images),
        /// so the shell's default document is bound to it here.
        /// </summary>
        private static void OpenUnifiedTaskFromStream(CompositionHost host, string path, string projectDirectory)
        {
            InstrumentPlugins.ComposeHardware(host, Enumerable.Empty<string>());
            Directory.CreateDirectory(projectDirectory);
            var documentManager = ComposeDocumentManager(host, projectDirectory, null);
            documentManager.FileTypes[UnifiedTask.FileExtension] = UnifiedTask.DefinitionType;
            var fileTypes = new FileTypeManager();
            fileTypes.FileTypes[UnifiedTask.DefinitionType] = (IFileType)host.Container.GetExports<IDocumentType, IDictionary<string, object>>()
                .Single(type => (string)type.Metadata["FileExtension"] == UnifiedTask.FileExtension).Value;
            host.Container.ComposeExportedValue<IFileTypeManager>(fileTypes);
            documentManager.NewProjectAsync(new ProjectCreateInfo()).Wait();
            NationalInstruments.Shell.Document document;
            using (var stream = File.OpenRead(path))
            {
                document = ShellUtilities.LoadUnifiedTaskDocumentInActiveProjectFromStreamAsync(host, documentManager, stream, Path.GetFileName(path)).Result;
            }
            Console.WriteLine($"Project {documentManager.ActiveProject.StoragePath}: {List(documentManager.ActiveProject.EnvoysInSourceFile.Select(e => e.Name.Last), ", ")}");
            Console.WriteLine($"Document {document.DocumentName} ({document.GetType().Name}), edited: {documentManager.EditedDocuments.Contains(document)}");
            foreach (var task in ShellUtilities.GetTasksFromEnvoy(document.Envoy))
            {
                Console.WriteLine($"  task {task.ReferencingEnvoy.Name.Last}: instrument {task.InstrumentName}, stopped {task.IsStopped}");
            }
        }

        private static void PrintUnifiedTask(Envoy envoy)
        {
            PrintLayout((UnifiedTask)envoy.ReferenceDefinition);
            foreach (var task in envoy.GetEmbeddedDefinitions<TaskDefinition>())
            {
                Console.WriteLine($"  embedded task {task.ReferencingEnvoy.Name.Last}: instrument {task.InstrumentName}, driver {task.DriverName}, "
                    + $"{task.PanelPresentation}, startup devices {List(task.StartupDevices, ", ")}");
            }
        }

        /// <summary>Prints each Task of the file with the signature its cache service gives, which links to it.</summary>
        private static void PrintTasks(CompositionHost host, string path)
        {
            foreach (var envoy in LoadTasks(host, path))
            {
                var task = (TaskDefinition)envoy.ReferenceDefinition;
                Console.WriteLine($"Task {task.TaskName}");
                Console.WriteLine($"  driver: {task.DriverName}");
                Console.WriteLine($"  instrument: {task.InstrumentName}");
                Console.WriteLine($"  devices: {task.DeviceList}");
                Console.WriteLine($"  configuration: {task.Configuration}");
                Console.WriteLine($"  signature: {envoy.QueryService<TaskCacheService>().Single().Signature}");
            }
        }

        /// <summary>
        /// Compiles each Task of the file through the compiler service bound to it and prints the errors reflected, or else
        /// the calls of its deploy and unload frames in the order their error wires chain them.
        /// </summary>
        private static void PrintCompiledTasks(CompositionHost host, string path)
        {
            foreach (var envoy in LoadTasks(host, path))
            {
                var task = (TaskDefinition)envoy.ReferenceDefinition;
                var dfir = envoy.QueryService<CompilerService>().Single().Compile();
                Console.WriteLine($"Task {task.TaskName} ({task.DriverName}, {task.InstrumentName})");
                foreach (var message in dfir.Reflector.Messages)
                {
                    Console.WriteLine($"  {message.Severity}: {message.Text}");
                }
                foreach (var frame in dfir.Reflector.Messages.Any() ? Enumerable.Empty<Frame>() : dfir.BlockDiagram.Nodes.OfType<Frame>())
                {
                    var calls = frame.Diagram.Nodes.OfType<MethodCall>().ToList();
                    Console.WriteLine($"  {frame.Procedure}:{(calls.Any() ? string.Empty : " no calls")}");
                    for (var call = calls.FirstOrDefault(c => c.ErrorInTerminal.Wires.Count == 0); call != null;
                        call = calls.FirstOrDefault(c => c.ErrorInTerminal.Wires.Any(w => w.Source == call.ErrorOutTerminal)))
                    {
                        var inputs = call.Terminals.Where(t => t.IsInput && t != call.ErrorInTerminal).Select(t => $"{t.Name} = {WiredValue(t)}");
                        Console.WriteLine($"    {call.Type.EntryPoint} in {call.Type.LibraryPath} ({call.Type.CallingConvention}, returns {call.Type.ReturnType}): {string.Join(", ", inputs)}");
                    }
                }
            }
        }

        /// <summary>What is wired into an input: a constant's value (a string's bytes without their ending zero), or the application's reference.</summary>
        private static string WiredValue(Terminal input)
        {
            var source = input.Wires.Single().Source.Owner;
            return !(source is Constant constant) ? "this application"
                : constant.Value is byte[] bytes ? "\"" + Encoding.UTF8.GetString(bytes, 0, bytes.Length - 1) + "\"" : constant.Value.ToString();
        }

        /// <summary>
        /// Runs the task of a .task file as its document does, on an instrument that replays the samples of a file: the
        /// instrument manager creates it through the driver of the task's instrument, stopped, and its configuration,
        /// devices and stopped state go into the task. A recording asked for while it is stopped starts it, locking the
        /// document; each block of samples is acquired and recorded (a timed recording keeps what falls in its
        /// milliseconds), then the instrument stops and shuts down.
        /// </summary>
        private static void RunTask(CompositionHost host, string taskPath, string samplesPath, double? milliseconds)
        {
            var task = SourceFile.Parse(Open(host, taskPath), host.Container.GetExportedValues<NamespaceSchema>().ToList(), Path.GetFileName(taskPath))
                .OfType<TaskDefinition>().Single();
            var envoy = new Envoy(host, new QualifiedName(Path.GetFileName(taskPath)), task.ModelDefinitionType) { ReferenceDefinition = task };
            var samples = new ReplayDriverFactory(samplesPath);
            // The host's parts: the task's driver, the instrument manager, the hardware discovered and the data log.
            var drivers = new CompositionBatch();
            drivers.AddExport(new Export(AttributedModelServices.GetContractName(typeof(IDriverFactory)), new Dictionary<string, object>
            {
                [CompositionConstants.ExportTypeIdentityMetadataName] = AttributedModelServices.GetTypeIdentity(typeof(IDriverFactory)),
                [nameof(IDriverFactoryInformation.InstrumentName)] = task.InstrumentName,
                [nameof(IDriverFactoryInformation.DriverName)] = task.DriverName,
            }, () => samples));
            host.Container.Compose(drivers);
            var instrumentManager = new InstrumentManager();
            host.SatisfyImportsOnce(instrumentManager);
            var catalog = new DiscoveryCatalog();
            foreach (var device in samples.Channels.Select(c => c.Split('/')[0]).Distinct())
            {
                catalog.Hardware.Add(new HardwareInformation(device, new GrpcDeviceServerIdentifier("localhost", 31763), task.InstrumentName));
            }
            var log = new DataLogIOProvider();
            host.Container.ComposeExportedValue(new DataIOHelper(log));
            PrintTaskState("Task", task);

            Instrument instrument;
            using (var manager = new TaskInstrumentManager(null, null, catalog, task, instrumentManager, new UnifiedDeviceManager(), null))
            {
                instrument = (Instrument)manager.Instrument;
                Console.WriteLine($"Instrument created on {string.Join(", ", ((DeviceManager)instrument.DeviceManager).DeviceNames)}");
                PrintTaskState("Task", task);
                var lockService = envoy.QueryService<TaskLockDocumentService>().Single();
                var stateObserver = new TaskDocumentInstrumentStateObserver(() => lockService) { ReadyForUIUpdates = true };
                var provider = new TaskDataRecordingProvider(instrument, host, new RecorderEvents(stateObserver), instrument.Start);
                stateObserver.TaskDataRecordingProvider = provider;
                instrument.AddStateObserver(stateObserver);
                if (milliseconds != null)
                {
                    var status = (RecordingManager)provider.RecordingStatus;
                    status.Mode = RecordingMode.Timed;
                    status.Duration = milliseconds.Value;
                }

                provider.StartRecording(Path.ChangeExtension(Path.GetFullPath(taskPath), ".tdms"), task.TaskName, PrecisionDateTime.Now,
                    path => Console.WriteLine($"Recording complete: {path}"));
                Console.WriteLine($"Running {!instrument.IsStopped}, recording {provider.IsRecording}, document locked {lockService.IsLocked}, status \"{stateObserver.EditorStatus}\"");
                PrintTaskState("Task while running", task);
                foreach (var block in samples.Blocks)
                {
                    instrument.Acquire(samples.Channels, block);
                }
                instrument.Stop();
                Console.WriteLine($"Stopped: running {!instrument.IsStopped}, recording {provider.IsRecording}, document locked {lockService.IsLocked}, status \"{stateObserver.EditorStatus}\"");
                foreach (var session in log.Sessions)
                {
                    Console.WriteLine($"Recorded to {session.FilePath} ({(session.IsClosed ? "closed" : "open")}):");
                    foreach (var record in session.Records)
                    {
                        var waveform = (AnalogWaveform<double>)record.Data;
                        Console.WriteLine($"  {record.GroupName}/{record.DataName} {record.DataType}{(record.FirstWrite ? " (first write)" : "")}: "
                            + $"{waveform.SampleCount} samples every {waveform.PrecisionTiming.SampleInterval}: {string.Join(" ", waveform.GetRawData())}");
                    }
                }
                foreach (var notification in instrument.Notifications)
                {
                    Console.WriteLine($"Notification: {notification.Title}: {notification.Description}");
                }
                PrintTaskState("Task after stop", task);
            }
            Console.WriteLine($"Instrument shut down {instrument.IsShutDown}");
        }

        private static void PrintTaskState(string step, TaskDefinition task)
        {
            Console.WriteLine($"{step} {task.TaskName}: stopped {task.IsStopped}, devices {task.DeviceList}, configuration {task.Configuration}");
        }

        /// <summary>
        /// Loads a unified task file and changes its layout as the layout editor does: the layout, an attribute, is
        /// updated through a strategy that tells the editor, which gives the unified task the new layout, and the change
        /// goes on the unified task's undo stack. It is undone and redone, printing the layout at each step.
        /// </summary>
        private static void UndoLayoutChange(CompositionHost host, string path)
        {
            var unifiedTask = SourceFile.Parse(Open(host, path), host.Container.GetExportedValues<NamespaceSchema>().ToList(), Path.GetFileName(path))
                .OfType<UnifiedTask>().Single();
            var undoRedo = UndoRedo.GetUndoRedoService(new Envoy(host, new QualifiedName(Path.GetFileName(path)), unifiedTask.ModelDefinitionType) { ReferenceDefinition = unifiedTask });
            var layout = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.AutomaticallyApplied,
                new HelpSource(unifiedTask, nameof(UnifiedTask.LayoutInformation)), unifiedTask.LayoutInformation);
            var strategy = new AttributeImmediateUpdateStrategy(new LayoutEditor(unifiedTask));
            PrintLayout("Before", unifiedTask);

            var modified = unifiedTask.UnifiedTaskLayoutInformation.Clone();
            var container = modified.ContainersInLayoutInformation.FirstOrDefault(c => c.PickerLayoutInformations.Count > 1)
                ?? throw new InvalidOperationException("No container of the layout holds several panels.");
            var panel = container.PickerLayoutInformations.Last();
            container.RemoveItem(panel);
            unifiedTask.UnifiedTaskLayoutInformation = modified;
            var (before, after) = (layout.CurrentValue, unifiedTask.LayoutInformation);
            undoRedo.AddToUndoStack(strategy, layout, new UpdateAction(() => layout.CurrentValue = after), new UpdateAction(() => layout.CurrentValue = before));
            layout.CurrentValue = after;
            PrintLayout($"Panel {panel.Name} taken out of {container.Name}", unifiedTask);

            undoRedo.Undo();
            PrintLayout("Undone", unifiedTask);
            undoRedo.Redo();
            PrintLayout("Redone", unifiedTask);
        }

        private static void PrintLayout(string step, UnifiedTask unifiedTask)
        {
            Console.WriteLine($"{step}: " + string.Join("; ", unifiedTask.UnifiedTaskLayoutInformation.ContainersInLayoutInformation
                .Select(c => $"{c.Name} [{string.Join(", ", c.PickerLayoutInformations.Select(p => p.Name))}]")));
        }

        private static void PrintConfiguration(string json)
        {
            Console.WriteLine("Edit-time configuration: " + PluginCommandLineParser.ParseEditTimeConfiguration(json));
            Console.WriteLine("Run-time configuration: " + PluginCommandLineParser.ParseRunTimeConfiguration(json));
            Console.WriteLine("Top-level keys: " + string.Join(", ", PluginCommandLineParser.GetTopLevelKeys(json)));
        }

        /// <summary>Lists the preference pages as the shell does, then takes the data-capture preferences through
        /// their page's view model: set, commit, read back, reset.</summary>
        private static void PrintPreferences(CompositionHost host, string captureDirectory)
        {
            foreach (var provider in host.Container.GetExports<UserPreferencesProvider, IDictionary<string, object>>()
                .OrderBy(p => (double)p.Metadata["Weight"]))
            {
                Console.WriteLine($"Preference page {provider.Metadata["Weight"]}: {provider.Value.PreferencesPageName}");
            }
            PrintDataCapturePreferences("Stored", new DataCapturePreferences(host));
            var viewModel = new DataCapturePreferencesViewModel(new DataCapturePreferences(host));
            viewModel.DefaultDirectory.CurrentValue = Path.GetFullPath(captureDirectory);
            viewModel.DataFormat.CurrentValue = DataCaptureFormat.Csv;
            viewModel.ImageFormat.CurrentValue = DataCaptureFormat.None;
            viewModel.FilePrefix.CurrentValue = "<document>_<date>";
            viewModel.OpenLocationAfterCapture.CurrentValue = true;
            Console.WriteLine($"Set: directory {viewModel.DefaultDirectory.CurrentValue}, data {viewModel.DataFormat.CurrentValue}, "
                + $"image {viewModel.ImageFormat.CurrentValue}, prefix {viewModel.FilePrefix.CurrentValue} (e.g. {viewModel.ExampleFilePrefix}), "
                + $"open location {viewModel.OpenLocationAfterCapture.CurrentValue}");
            PrintDataCapturePreferences("Stored before commit", new DataCapturePreferences(host));
            viewModel.CommitChanges();
            PrintDataCapturePreferences("Committed, read back", new DataCapturePreferences(host));
            viewModel.ResetToDefaults();
            PrintDataCapturePreferences("Reset, stored before commit", new DataCapturePreferences(host));
            viewModel.CommitChanges();
            PrintDataCapturePreferences("Reset, committed, read back", new DataCapturePreferences(host));
        }

        /// <summary>The host's document manager over the given project directory; its pin map files end in .pinmapxml.</summary>
        private static DocumentManager ComposeDocumentManager(CompositionHost host, string projectDirectory, CommandLineArguments commandLine)
        {
            var documentManager = new DocumentManager(host, projectDirectory, commandLine);
            documentManager.FileTypes[".pinmapxml"] = PinMapDefinition.ModelDefinitionTypeKeyword;
            host.Container.ComposeExportedValue<IDocumentManager>(documentManager);
            host.Container.ComposeExportedValue<IDocumentTypeManager>(documentManager);
            return documentManager;
        }

        /// <summary>With per-project pin maps on, stores the default pin map in the pin/site-aware preferences, starts the
        /// host with the command line given and creates a project: prints its files, the active pin map and the usage events.</summary>
        private static void PrintProjectWithDefaultPinMap(CompositionHost host, string defaultPinMap, CommandLineArguments commandLine)
        {
            IFConvertersFeatureToggles.IsPerProjectPinMapEnabled = true;
            var preferences = new PinSiteAwarePreferences();
            preferences.FullFilePath.CurrentValue = Path.GetFullPath(defaultPinMap);
            preferences.CommitChanges();
            Console.WriteLine($"Default pin map: {PinSiteAwarePreferences.DefaultPinMapFilePath}");
            var documentManager = ComposeDocumentManager(host, Path.GetDirectoryName(Path.GetFullPath(defaultPinMap)), commandLine);
            // Started with a pin map on its command line, the host tells the initialization to use that one.
            host.GetSharedExportedValue<AddPinMapProjectInitialization>().UseCommandLinePinMap = commandLine.TryGetArgument("pinMap", out var pinMap);
            Console.WriteLine("Command-line pin map: " + (pinMap ?? "none"));
            var project = documentManager.NewProjectAsync(new ProjectCreateInfo()).Result;
            Console.WriteLine($"New project {project.StoragePath}, files:");
            foreach (var envoy in project.EnvoysInSourceFile)
            {
                PrintPinMapFile(envoy);
            }
            var active = project.EnvoysInSourceFile.FirstOrDefault(IsActiveAttachedProperty.GetIsActive);
            Console.WriteLine("Active pin map: " + (active?.GetFilePath() ?? "none"));
            PrintUsageEvents();
        }

        /// <summary>Creates a project in the directory and a new pin map in it, as File > New does; saves it and prints it.</summary>
        private static void PrintNewPinMap(CompositionHost host, string directory)
        {
            var documentManager = ComposeDocumentManager(host, Directory.CreateDirectory(directory).FullName, null);
            var project = documentManager.NewProjectAsync(new ProjectCreateInfo()).Result;
            var envoy = documentManager.CreateNewDocumentAsync(PinMapDefinition.ModelDefinitionTypeKeyword, null, null).Result.Envoy;
            Console.WriteLine($"New project {project.StoragePath}, new pin map {envoy.GetFilePath()} (new and unsaved: {envoy.IsNewAndUnsaved})");
            envoy.GetReferencedFileService().SaveAsync().Wait();
            Console.WriteLine($"Saved (new and unsaved: {envoy.IsNewAndUnsaved}):");
            Console.WriteLine(File.ReadAllText(envoy.GetFilePath()));
            envoy.GetReferencedFileService().LoadAsync().Wait();
            Console.WriteLine("Loaded back:");
            PrintPinMapFile(envoy);
            PrintUsageEvents();
        }

        private static void PrintPinMapFile(Envoy envoy)
        {
            var pinMap = (envoy.ReferenceDefinition as PinMapDefinition)?.PinMap;
            Console.WriteLine($"  {envoy.GetFilePath()}{(IsActiveAttachedProperty.GetIsActive(envoy) ? " (active)" : string.Empty)}");
            Console.WriteLine(pinMap == null
                ? "    not loaded"
                : $"    sites {List(pinMap.GetSites, ", ")}; pins {List(pinMap.GetPins, ", ")}; "
                    + $"connections to sites {List(pinMap.GetPinConnections.Select(c => string.Join(",", c.SiteNumbers)), " | ")}");
        }

        private static string List<T>(IEnumerable<T> items, string separator) => items.Any() ? string.Join(separator, items) : "none";

        private static void PrintUsageEvents()
        {
            foreach (var usage in CoreEventSource.Log.LoggedUsage)
            {
                Console.WriteLine($"Usage event {usage.EventKey}: "
                    + string.Join(", ", usage.Data.Select(d => $"{d.Key} {(d.Value is int[] values ? "[" + string.Join(", ", values) + "]" : d.Value)}")));
            }
        }

        private static void PrintDataCapturePreferences(string step, DataCapturePreferences preferences)
        {
            Console.WriteLine($"{step}: directory {preferences.DefaultDirectory.CurrentValue}, data {preferences.DataFormat.CurrentValue}, "
                + $"image {preferences.ImageFormat.CurrentValue}, prefix {preferences.FilePrefix.CurrentValue}, "
                + $"open location {preferences.OpenLocationAfterCapture.CurrentValue}");
        }
    

        /// <summary>
        /// The driver of the task's instrument: its instruments start stopped and replay the samples of a file. The file
        /// gives the sample interval ("interval SECONDS"), the channels ("channels NAME ..."), then a line of values
        /// per sample, one per channel; a blank line ends a block, which the instrument acquires at once.
        /// </summary>
        private sealed class ReplayDriverFactory : IDriverFactory
        {
            public ReplayDriverFactory(string path)
            {
                var block = new List<double[]>();
                foreach (var line in File.ReadLines(path).Select(l => l.Trim()).Concat(new[] { string.Empty }).Where(l => !l.StartsWith("#")))
                {
                    var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                    {
                        if (block.Count > 0)
                        {
                            Blocks.Add(Channels.Select((_, c) => Waveform(block.Select(values => values[c]).ToArray())).ToArray());
                        }
                        block.Clear();
                    }
                    else if (words[0] == "interval")
                    {
                        Interval = double.Parse(words[1], CultureInfo.InvariantCulture);
                    }
                    else if (words[0] == "channels")
                    {
                        Channels = words.Skip(1).ToArray();
                    }
                    else
                    {
                        block.Add(words.Select(w => double.Parse(w, CultureInfo.InvariantCulture)).ToArray());
                    }
                }
            }

            public double Interval { get; private set; }

            public string[] Channels { get; private set; } = new string[0];

            public List<AnalogWaveform<double>[]> Blocks { get; } = new List<AnalogWaveform<double>[]>();

            public INameValidator CreateNameValidator() => null;

            public IDriverDeployment CreateDriverDeployment() => null;

            public IInstrument CreateInstrument(InstrumentManagerCreateParameters parameters)
            {
                // Megabytes per second: eight bytes per sample of each channel.
                var instrument = new Instrument(parameters.Configuration, string.Join(",", Channels), true, true, Channels.Length * 8 / Interval / 1e6,
                    Channels.Select(c => new DataInformation(c, new AnalogWaveform<double>(0).GetNIType())));
                instrument.DeviceManager.AddDevices(parameters.Devices);
                return instrument;
            }

            private AnalogWaveform<double> Waveform(double[] values)
            {
                var waveform = AnalogWaveform<double>.FromArray1D(values);
                waveform.PrecisionTiming = PrecisionWaveformTiming.CreateWithRegularInterval(PrecisionTimeSpan.FromSeconds(Interval));
                return waveform;
            }
        }

        /// <summary>Tells the task's state observer when the recorder starts and stops, as the task's document does.</summary>
        private sealed class RecorderEvents : ITaskRecorderObserver
        {
            private readonly TaskDocumentInstrumentStateObserver stateObserver;

            public RecorderEvents(TaskDocumentInstrumentStateObserver stateObserver)
            {
                this.stateObserver = stateObserver;
            }

            public void OnStartRecording(TaskRecorder taskRecorder)
            {
                Console.WriteLine("Recorder started");
                stateObserver.OnStartRecording(null);
            }

            public void OnStopRecording(TaskRecorder taskRecorder)
            {
                Console.WriteLine("Recorder stopped");
                stateObserver.OnStopRecording(null);
            }
        }

        /// <summary>The layout editor: a changed layout attribute gives the unified task that layout.</summary>
        private sealed class LayoutEditor : IAttributeObserver
        {
            private readonly UnifiedTask unifiedTask;

            public LayoutEditor(UnifiedTask unifiedTask)
            {
                this.unifiedTask = unifiedTask;
            }

            public void OnChangeAttributes(IAttributeUpdater sender, IReadOnlyCollection<IAttribute> changedAttributes)
            {
                foreach (var layout in changedAttributes.OfType<IStringAttribute>())
                {
                    unifiedTask.UnifiedTaskLayoutInformation = new UnifiedTaskLayoutInformation(layout.CurrentValue);
                }
            }
        }
    
    }
}
