// A short host: does the desktop shell's part for the plug-in and drives its jobs on the files given.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.FeatureToggles;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The host composes the plug-in and its own instrument plug-ins, but no part that carries a LicenseIdentifier.
            var host = new CompositionHost(new FilteredCatalog(new TypeCatalog(LoadableTypes(typeof(PluginCommandLineParser).Assembly).Concat(InstrumentPlugins.Types)),
                part => !part.Metadata.ContainsKey("LicenseIdentifier")));
            host.Container.ComposeExportedValue<IApplicationFeatureSet>(
                new ApplicationFeatureSet(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)));
            Console.WriteLine($"Composed {host.Container.Catalog.Parts.Count()} plug-in parts.");
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Host.exe config FILE.json | open FILE | layout FILE.sfp | task FILE | preferences DIRECTORY | pinmap DEFAULT.pinmapxml [-pinMap FILE.pinmapxml] | newpinmap DIRECTORY | new OUT.sfp [NAME:INSTRUMENT ...]");
                return 2;
            }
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
                default:
                    Console.WriteLine($"unknown command {args[0]}");
                    return 2;
            }
        }

        /// <summary>The plug-in's types that load here: under Mono the WPF ones do not.</summary>
        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        /// <summary>The host's document load: reads the saved file and brings it to the current format.</summary>
        private static XElement Open(CompositionHost host, string path)
        {
            return SourceFile.Upgrade(XElement.Load(path), host.Container.GetExportedValues<NamespaceSchema>());
        }

        /// <summary>
        /// The host's load of task definitions: the Task of a .task file, or each Task a .sfp embeds, is parsed and put
        /// in an envoy of its own, whose cache service gives the signature that links to it.
        /// </summary>
        private static void PrintTasks(CompositionHost host, string path)
        {
            var schemas = host.Container.GetExportedValues<NamespaceSchema>().ToList();
            var file = Open(host, path);
            var taskElement = XName.Get(TaskDefinition.ElementName, Constants.Namespace);
            var taskFiles = file.Element(taskElement) != null
                ? new[] { (Name: Path.GetFileName(path), File: file) }
                : file.Descendants(taskElement).Select(t => (Name: (string)t.Attribute("Name"), File: new XElement(file.Name, file.Elements(SourceFile.NamespaceEntry), t))).ToArray();
            foreach (var taskFile in taskFiles)
            {
                foreach (var task in SourceFile.Parse(taskFile.File, schemas, taskFile.Name).OfType<TaskDefinition>())
                {
                    var envoy = new Envoy(host, new QualifiedName(taskFile.Name), task.ModelDefinitionType) { ReferenceDefinition = task };
                    Console.WriteLine($"Task {task.TaskName}");
                    Console.WriteLine($"  driver: {task.DriverName}");
                    Console.WriteLine($"  instrument: {task.InstrumentName}");
                    Console.WriteLine($"  devices: {task.DeviceList}");
                    Console.WriteLine($"  configuration: {task.Configuration}");
                    Console.WriteLine($"  signature: {envoy.QueryService<TaskCacheService>().Single().Signature}");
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

        private static void PrintUnifiedTask(Envoy envoy)
        {
            PrintLayout((UnifiedTask)envoy.ReferenceDefinition);
            foreach (var task in envoy.GetEmbeddedDefinitions<TaskDefinition>())
            {
                Console.WriteLine($"  embedded task {task.ReferencingEnvoy.Name.Last}: instrument {task.InstrumentName}, driver {task.DriverName}, "
                    + $"{task.PanelPresentation}, startup devices {List(task.StartupDevices, ", ")}");
            }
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
    }
}
