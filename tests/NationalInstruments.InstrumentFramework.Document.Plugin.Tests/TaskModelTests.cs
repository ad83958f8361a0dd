/*
 * Checks how task definitions are loaded, saved and created. TaskFile builds a source file whose
 * Namespace element carries a chosen version. Parse upgrades and then parses it with the host's
 * namespace schemas, and Load puts the parsed task into an envoy on a freshly composed host. The
 * tests cover a save round trip, a new task's defaults, the cache signature across transactions
 * and undo, which targets accept tasks, renaming with linked copies, and an unloaded task's merge
 * scripts. The nested exports are host parts that individual tests add to their composition.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.NativeTarget;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VI.Design;
using Xunit;

namespace NationalInstruments.InstrumentFramework.Document.Plugin.Tests
{
    public class TaskModelTests
    {
        private const string AnalogInput = "NationalInstruments.InstrumentFramework.AnalogInput";

        private static readonly XName TaskElement = XName.Get("Task", SourceModel.Constants.Namespace);

        /// <summary>
        /// The version argument lets a test load old files, such as 1.0.0d4, through the upgrade
        /// step. The task arguments become attributes and children of the Task element.
        /// </summary>
        private static XElement TaskFile(string version, params object[] task) =>
            new XElement("SourceFile", new XElement("Namespace", new XAttribute("Name", SourceModel.Constants.Namespace), new XAttribute("Version", version)), new XElement(TaskElement, task));

        /// <summary>
        /// Upgrade runs before Parse so older files reach the current schema. Single() requires the
        /// file to yield exactly one definition.
        /// </summary>
        private static TaskDefinition Parse(XElement file, IEnumerable<NamespaceSchema> schemas) =>
            (TaskDefinition)SourceFile.Parse(SourceFile.Upgrade(file, schemas), schemas, "Scope.task").Single();

        /// <summary>Loads a saved task as the host does and puts it in an envoy of its own.</summary>
        private static (Envoy Envoy, TaskDefinition Task) Load(XElement file, params System.Type[] hostParts)
        {
            // Each call composes its own host, so two loads in one test share no composition
            // state.
            var host = TestHost.Compose(hostParts);
            var task = Parse(file, host.Container.GetExportedValues<NamespaceSchema>().ToList());
            // The envoy takes its type from the parsed task. Services queried on the envoy work on
            // this task through ReferenceDefinition.
            return (new Envoy(host, new QualifiedName("Scope.task"), task.ModelDefinitionType) { ReferenceDefinition = task }, task);
        }

        [Fact]
        public void ATaskParsedThroughItsFactorySavesAsItWasRead()
        {
            var file = TaskFile("22.2.0d0", new XAttribute("InstrumentName", "NationalInstruments.InstrumentFramework.Scope"), new XAttribute("DriverName", "niScope"),
                new XAttribute("Configuration", "{\"Channels\":[]}"), new XAttribute("DeviceList", "PXI1Slot2,PXI1Slot3"),
                new XElement(XName.Get("TaskDependencyContent", SourceModel.Constants.Namespace), new XAttribute("DependencyName", "NI::Scope::Types.udr::Session")));

            var schemas = TestHost.Compose().Container.GetExportedValues<NamespaceSchema>().ToList();

            // A copy is parsed so that file stays unchanged for the DeepEquals comparison below.
            var task = Parse(new XElement(file), schemas);

            // TaskName is Scope, from the Scope.task name given to Parse; no attribute in the file
            // carries it.
            Assert.Equal(("Scope", "niScope", "{\"Channels\":[]}", "PXI1Slot2,PXI1Slot3", false), (task.TaskName, task.DriverName, task.Configuration, task.DeviceList, task.IsStopped));
            var saved = SourceFile.Save(new[] { task }, schemas);
            // The saved XML must equal the file node for node, including the dependency child
            // element.
            Assert.True(XNode.DeepEquals(file, saved), saved.ToString());
        }

        [Fact]
        public void ANewTaskTakesTheDriverOfItsInstrumentAndItsDefaults()
        {
            var host = TestHost.Compose(typeof(DaqmxDriverFactory), typeof(AnalogInputInitializeEnvoyFactory));
            // The envoy's type is the instrument name itself. The AnalogInput initializer bound to
            // that type sets the task up with the DAQmx driver exported for the instrument.
            var envoy = new Envoy(host, new QualifiedName("Voltage.task"), AnalogInput);

            var task = (TaskDefinition)envoy.CreateNewDefinition();

            // A new task has empty configuration and device list, is not stopped, and has
            // FirstOpen set. Its envoy gains the driver as a binding keyword and takes the task
            // definition type.
            Assert.Equal((AnalogInput, "DAQmx", string.Empty, string.Empty, false, true), (task.InstrumentName, task.DriverName, task.Configuration, task.DeviceList, task.IsStopped, task.FirstOpen));
            Assert.Contains(new BindingKeyword("DAQmx"), envoy.BindingKeywords);
            Assert.Equal(new BindingKeyword(TaskDefinition.DefinitionType), envoy.ModelDefinitionType);
        }

        [Fact]
        public void TheCacheReportsTheSignatureOfTheTaskAsItChanges()
        {
            // A DAQmx task of 2019 gets the dependency content that carries its signature.
            var (envoy, task) = Load(TaskFile("1.0.0d4", new XAttribute("DriverName", "DAQmx"), new XAttribute("Configuration", "{}")));
            var cache = envoy.QueryService<TaskCacheService>().Single();
            var changes = new List<string>();
            cache.ExportsChanged += (service, names) => changes.AddRange(names);
            // Loading the old file gives a signature named InitialSig.
            Assert.Equal("InitialSig", cache.Signature.GetUserDefinedName());

            // A configuration change alone leaves the signature unchanged and raises no
            // ExportsChanged.
            using (var transaction = task.TransactionManager.BeginTransaction("configure"))
            {
                task.Configuration = "{\"Rate\":10}";
                transaction.Commit();
            }
            Assert.Equal(("InitialSig", 0), (cache.Signature.GetUserDefinedName(), changes.Count));

            using (var transaction = task.TransactionManager.BeginTransaction("modify"))
            {
                // ModifySignature inside a transaction renames the signature and raises exactly
                // one change, named Signature.
                task.Components.OfType<TaskSignature>().Single().ModifySignature();
                transaction.Commit();
            }
            Assert.Equal(("ModifiedSig", "Signature"), (cache.Signature.GetUserDefinedName(), changes.Single()));

            // Undo restores InitialSig.
            task.TransactionManager.Undo();
            Assert.Equal("InitialSig", cache.Signature.GetUserDefinedName());
        }

        [Fact]
        public void OnlyNativeTargetsThatAreNotRealTimeHoldTasks()
        {
            var host = TestHost.Compose();
            // Builds a target envoy with the given keywords plus AnyTarget and returns its single
            // support policy.
            ITargetDefinitionTypeSupportPolicy Policy(params BindingKeyword[] keywords)
            {
                var target = new Envoy(host, new QualifiedName("Target"), "Target");
                keywords.Concat(new BindingKeyword[] { "AnyTarget" }).ToList().ForEach(target.BindingKeywords.Add);
                return target.QueryService<ITargetDefinitionTypeSupportPolicy>().Single();
            }
            var realTime = new BindingKeyword("RealTimeTarget", "http://www.ni.com/LabVIEW.RealTime");

            // A native target accepts tasks; with the real-time keyword added, or without the
            // native keyword, it refuses them. A non-task type is still accepted on a real-time
            // target.
            Assert.True(Policy(NativeTargetDefinition.ModelDefinitionTypeKeyword).SupportsModelDefinitionType(TaskDefinition.DefinitionType, AnalogInput));
            Assert.False(Policy(NativeTargetDefinition.ModelDefinitionTypeKeyword, realTime).SupportsModelDefinitionType(TaskDefinition.DefinitionType, AnalogInput));
            Assert.False(Policy().SupportsModelDefinitionType(TaskDefinition.DefinitionType, AnalogInput));
            Assert.True(Policy(realTime).SupportsModelDefinitionType("Other", "NationalInstruments.InstrumentFramework.Dmm"));
        }

        [Fact]
        public void ATaskIsNotRenamedWhileALinkedCopyCannotBeConfigured()
        {
            // Two copies loaded separately, each with the project-item info factory, the second
            // linked to the first.
            var (envoy, _) = Load(TaskFile("22.2.0d0", new XAttribute("DriverName", "niScope")), typeof(TaskProjectItemInfoFactory));
            var (linked, _) = Load(TaskFile("22.2.0d0", new XAttribute("DriverName", "niScope")), typeof(TaskProjectItemInfoFactory));
            envoy.LinkedEnvoys.Add(linked);
            var info = (TaskProjectItemInfo)envoy.QueryService<IProjectItemInfo>().Single();

            Assert.True(info.CanRename);
            ((TaskProjectItemInfo)linked.QueryService<IProjectItemInfo>().Single()).CanConfigureTask = false;
            Assert.False(info.CanRename);
            Assert.True(info.ValidateName("Any name.task"));
        }

        [Fact]
        public void AnUnloadedTaskGivesPlaceholdersForTheDiagramAndThePanel()
        {
            var envoy = new Envoy(TestHost.Compose(), new QualifiedName("Scope.task"), TaskDefinition.DefinitionType);

            // Even with no definition loaded, the envoy supplies merge scripts, and their root
            // elements are placeholders.
            var scripts = envoy.QueryService<IProvideMergeScriptData>().Single().MergeScriptData.ToList();

            Assert.Equal(new[] { VIDiagramControl.ClipboardDataFormat, VIPanelControl.ClipboardDataFormat }, scripts.Select(s => s.ClipboardDataFormat));
            Assert.Equal(new[] { "TaskPlaceholderNode", "TaskPlaceholderControl" }, scripts.Select(s => XElement.Parse(s.MergeScript).Name.LocalName));

            // A copy under the null target loads the first linked task that is not under it.
            var loaded = new List<string>();
            // The loader records the envoy's name and returns null, so the test sees which links
            // were loaded without loading a task.
            Envoy Linked(string name, bool underNullTarget) => new Envoy(TestHost.Compose(), new QualifiedName(name), TaskDefinition.DefinitionType)
                { UnderNullTarget = underNullTarget, Loader = () => { loaded.Add(name); return null; } };
            envoy.UnderNullTarget = true;
            envoy.LinkedEnvoys.Add(Linked("Other copy.task", true));
            envoy.LinkedEnvoys.Add(Linked("Scope.task", false));
            // Still two scripts, and Other copy.task, itself under the null target, is passed
            // over.
            Assert.Equal(2, envoy.QueryService<IProvideMergeScriptData>().Single().MergeScriptData.Count());
            Assert.Equal(new[] { "Scope.task" }, loaded);
        }

        [Export(typeof(IDriverFactory))]
        [ExportMetadata(nameof(IDriverFactoryInformation.InstrumentName), AnalogInput)]
        [ExportMetadata(nameof(IDriverFactoryInformation.DriverName), "DAQmx")]
        public sealed class DaqmxDriverFactory : IDriverFactory
        {
            public INameValidator CreateNameValidator() => null;

            /// <summary>
            /// No instrument is made; the test that uses this factory only creates a definition.
            /// </summary>
            public IInstrument CreateInstrument(InstrumentManagerCreateParameters parameters) => null;

            public IDriverDeployment CreateDriverDeployment() => null;
        }

        /// <summary>
        /// Binds the base task initializer to the AnalogInput type, so a new envoy of that type
        /// becomes a task.
        /// </summary>
        [ExportEnvoyServiceFactory(typeof(IInitializeEnvoy))]
        [BindsToModelDefinitionType(AnalogInput)]
        public sealed class AnalogInputInitializeEnvoyFactory : BaseTaskInitializeEnvoyFactory
        {
        }

        /// <summary>
        /// Binds the base project-item info factory to the task type, which is what the rename test
        /// queries.
        /// </summary>
        [ExportEnvoyServiceFactory(typeof(IProjectItemInfo))]
        [BindsToModelDefinitionType(TaskDefinition.DefinitionType)]
        public sealed class TaskProjectItemInfoFactory : BaseTaskProjectItemInfoFactory
        {
        }
    }
}
