/*
 * Compiles instrument tasks and aggregate tasks through a test composition host and inspects the
 * resulting dataflow graph. Compile builds a one-task source file in memory, parses it with the
 * host's namespace schemas, and asks the task's envoy for its compiler service. Calls then walks
 * the method calls of one procedure's frame along their error wires. Two driver factories exported
 * here give the host a formatting DAQmx driver and a plain scope driver. This lets the tests
 * compare formatted with unformatted names and configurations, and also check a missing
 * instrument-driver match, an empty configuration and the dependencies of an aggregate task
 * package.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.InstrumentFramework.Document.Compiler;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.NativeTarget;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using Xunit;

namespace NationalInstruments.InstrumentFramework.Document.Plugin.Tests
{
    public class CompilerTests
    {
        /// <summary>
        /// Instrument names matched against the InstrumentName export metadata of the drivers
        /// below.
        /// </summary>
        private const string AnalogInput = "NationalInstruments.InstrumentFramework.AnalogInput";
        private const string Scope = "NationalInstruments.InstrumentFramework.Scope";

        /// <summary>Loads a saved task as the host does, in an envoy named Voltage.task, and compiles it through its compiler service.</summary>
        private static DfirRoot Compile(string instrumentName, string driverName, string configuration)
        {
            // Only this class's two drivers are added, so an instrument and driver pair that
            // neither of them exports finds no driver.
            var host = TestHost.Compose(typeof(FormattingDaqmxDriver), typeof(ScopeDriver));
            // Built as a saved file would be: a Namespace entry with its version, then a Task
            // element in that namespace carrying instrument, driver and configuration as
            // attributes.
            var file = new XElement("SourceFile", new XElement("Namespace", new XAttribute("Name", SourceModel.Constants.Namespace), new XAttribute("Version", "22.2.0d0")),
                new XElement(XName.Get("Task", SourceModel.Constants.Namespace), new XAttribute("InstrumentName", instrumentName), new XAttribute("DriverName", driverName), new XAttribute("Configuration", configuration)));
            // Single makes the helper fail if parsing yields anything other than one task
            // definition.
            var task = SourceFile.Parse(file, host.Container.GetExportedValues<NamespaceSchema>(), "Voltage.task").OfType<TaskDefinition>().Single();
            // The envoy name supplies the task name Voltage.task, from which every expected name
            // input below is built.
            var envoy = new Envoy(host, new QualifiedName("Voltage.task"), task.ModelDefinitionType) { ReferenceDefinition = task };
            return envoy.QueryService<CompilerService>().Single().Compile();
        }

        /// <summary>The calls of the procedure's frame in the order their error wires chain them: the entry point and the value wired into each input.</summary>
        private static List<(string EntryPoint, Dictionary<string, object> Inputs)> Calls(DfirRoot dfir, CodeProcedure procedure)
        {
            // Takes only the calls inside the frame for the given procedure; Single fails if that
            // procedure has no frame or more than one.
            var calls = dfir.BlockDiagram.Nodes.OfType<Frame>().Single(f => f.Procedure == procedure).Diagram.Nodes.OfType<MethodCall>().ToList();
            var result = new List<(string, Dictionary<string, object>)>();
            // Starts at the call with an unwired error input, then repeatedly picks the call whose
            // error input is wired from the previous call's error output. The list therefore comes
            // out in execution order, for example Register then Deploy.
            for (var call = calls.FirstOrDefault(c => c.ErrorInTerminal.Wires.Count == 0); call != null;
                call = calls.FirstOrDefault(c => c.ErrorInTerminal.Wires.Any(w => w.Source == call.ErrorOutTerminal)))
            {
                // Maps each input except error-in to its wire's source: a constant's value, with
                // byte arrays turned back into UTF-8 text, or otherwise the source node itself, as
                // with the application reference.
                result.Add((call.Type.EntryPoint, call.Terminals.Where(t => t.IsInput && t != call.ErrorInTerminal).ToDictionary(t => t.Name, t =>
                    t.Wires.Single().Source.Owner is Constant constant ? (constant.Value is byte[] bytes ? Encoding.UTF8.GetString(bytes) : constant.Value) : t.Wires.Single().Source.Owner)));
            }
            // Fails when the error wires do not join every call into one chain, since calls not
            // reached make the counts differ.
            Assert.Equal(calls.Count, result.Count);
            return result;
        }

        [Fact]
        public void ATaskRegistersThenDeploysAndUndeploysThenUnregistersThroughItsDriver()
        {
            // With the formatting driver, Voltage.task becomes NI Voltage.task, and the
            // configuration is prefixed with that formatted name.
            var dfir = Compile(AnalogInput, "DAQmx", "{\"Rate\":10}");

            var deploy = Calls(dfir, CodeProcedure.ProcedureTaskDeploy);
            var unload = Calls(dfir, CodeProcedure.ProcedureTaskUnload);

            Assert.Empty(dfir.Reflector.Messages);
            Assert.Equal(new[] { "Register", "Deploy" }, deploy.Select(c => c.EntryPoint));
            Assert.Equal(new[] { "Undeploy", "Unregister" }, unload.Select(c => c.EntryPoint));
            // String constants are compared with a trailing \0, the zero byte kept in their byte
            // arrays.
            Assert.All(deploy.Concat(unload), c => Assert.Equal("NI Voltage.task\0", c.Inputs["userVisibleName"]));
            Assert.All(deploy.Concat(unload), c => Assert.IsType<ThisApplicationReference>(c.Inputs["lvAppRef in"]));
            // Register gets an empty compiled name and filter, each just \0, and the formatted
            // task name as its display JSON.
            Assert.Equal(("\0", "NI Voltage.task\0", "\0"), ((string)deploy[0].Inputs["compiledName"], (string)deploy[0].Inputs["displayJson"], (string)deploy[0].Inputs["filterJson"]));
            // Deploy gets configuration format 2, the formatted configuration, an empty context
            // and deployment condition 1; Undeploy is checked for the same condition.
            Assert.Equal((2, "NI Voltage.task: {\"Rate\":10}\0", "\0", 1), ((int)deploy[1].Inputs["driverConfigurationFormat"], (string)deploy[1].Inputs["driverConfiguration"],
                (string)deploy[1].Inputs["contextJson"], (int)deploy[1].Inputs["deploymentCondition"]));
            Assert.Equal(1, unload[0].Inputs["deploymentCondition"]);
        }

        [Fact]
        public void AnEmptyConfigurationIsReportedWithThePluginsOwnText()
        {
            // An empty configuration yields exactly one error, whose text is the plugin's own
            // resource string.
            var dfir = Compile(AnalogInput, "DAQmx", string.Empty);

            var message = Assert.Single(dfir.Reflector.Messages);
            Assert.Equal((MessageSeverity.Error, Strings.InvalidDriverConfigurationError), (message.Severity, message.Text));
        }

        [Fact]
        public void WithoutADriverOfTheTasksInstrumentAndDriverTheFramesHaveNoCalls()
        {
            // Scope with DAQmx matches neither exported driver, so both frames are expected empty;
            // Calls still returns, because its loop never starts on an empty frame.
            var dfir = Compile(Scope, "DAQmx", "{}");

            Assert.Empty(Calls(dfir, CodeProcedure.ProcedureTaskDeploy));
            Assert.Empty(Calls(dfir, CodeProcedure.ProcedureTaskUnload));
        }

        [Fact]
        public void ADriverThatDoesNotFormatGetsTheNameAndConfigurationAsTheyAre()
        {
            // ScopeDriver does no formatting, so the name and configuration pass through with only
            // the trailing \0; index 1 is the second call of each chain.
            var dfir = Compile(Scope, "niScope", "{\"Channels\":[]}");

            var deploy = Calls(dfir, CodeProcedure.ProcedureTaskDeploy)[1];
            Assert.Equal(("Voltage.task\0", "{\"Channels\":[]}\0"), (deploy.Inputs["userVisibleName"], deploy.Inputs["driverConfiguration"]));
            Assert.Equal("Voltage.task\0", Calls(dfir, CodeProcedure.ProcedureTaskUnload)[1].Inputs["userVisibleName"]);
        }

        [Fact]
        public async System.Threading.Tasks.Task AnAggregateTaskDependsOnTheTasksOfItsDriver()
        {
            // Uses the driver and envoy factories from TaskModelTests instead of this class's
            // drivers.
            var host = TestHost.Compose(typeof(TaskModelTests.DaqmxDriverFactory), typeof(TaskModelTests.AnalogInputInitializeEnvoyFactory));
            var target = new Envoy(host, new QualifiedName("My Computer"), NativeTargetDefinition.ModelDefinitionTypeKeyword) { Project = new Project(host, null, new Dictionary<string, BindingKeyword>()) };
            target.BindingKeywords.Add("InProcessNativeDesktopTarget");
            // Two analog-input tasks are embedded around a task bound to niDMM; the expected
            // dependencies list only the two analog-input tasks, in the order they were added.
            target.AddNewEmbeddedDefinitionReference(AnalogInput, new QualifiedName("Voltage.task"));
            var dmm = new Envoy(host, new QualifiedName("Dmm.task"), TaskDefinition.DefinitionType);
            dmm.BindingKeywords.Add("niDMM");
            target.AddEmbeddedEnvoy(dmm);
            target.AddNewEmbeddedDefinitionReference(AnalogInput, new QualifiedName("Current.task"));

            // Registering twice under the same DAQmx aggregate name must still leave exactly one
            // aggregate envoy on the target.
            AggregateTaskRegistrationUtilities.RegisterAggregateTask(AggregateTaskRegistrationUtilities.MakeAggregateTaskName("DAQmx"), target);
            AggregateTaskRegistrationUtilities.RegisterAggregateTask(AggregateTaskRegistrationUtilities.MakeAggregateTaskName("DAQmx"), target);
            var aggregate = Assert.Single(target.Envoys, e => e.ModelDefinitionType == AggregateTask.DefinitionType);
            var dfir = aggregate.QueryService<CompilerService>().Single().Compile();
            var compiler = new NativeTargetCompiler(target);
            // Compiling returns a token for the built package, which is then looked up in the
            // compiler's BuiltPackages.
            var compiled = await compiler.CompileAsync(new CompileSpecification(dfir.Name, BuildSpec.Default), dfir);

            var package = compiler.BuiltPackages[compiled.Item1.BuiltPackageToken];
            Assert.IsType<AggregateTaskBuiltPackage>(package);
            // Dependency names are qualified by the target's name, for example My
            // Computer\Voltage.task.
            Assert.Equal(new[] { @"My Computer\Voltage.task", @"My Computer\Current.task" }, package.GetDependencies().Cast<CompileSpecification>().Select(s => s.Name.ToString()));
        }

        /// <summary>A DAQmx driver that formats the task's name and puts it before the configuration.</summary>
        [Export(typeof(IDriverFactory))]
        [ExportMetadata(nameof(IDriverFactoryInformation.InstrumentName), AnalogInput)]
        [ExportMetadata(nameof(IDriverFactoryInformation.DriverName), "DAQmx")]
        public sealed class FormattingDaqmxDriver : IDriverFactory, IDriverDeployment
        {
            public string DriverLibraryPath => "daqmx.dll";

            public string DriverRegisterEntryPoint => "Register";

            public string DriverDeployEntryPoint => "Deploy";

            public string DriverUndeployEntryPoint => "Undeploy";

            public string DriverUnregisterEntryPoint => "Unregister";

            public INameValidator CreateNameValidator() => null;

            public IInstrument CreateInstrument(InstrumentManagerCreateParameters parameters) => null;

            /// <summary>
            /// Acts as its own deployment, so the entry points and formatting methods of this class
            /// are what the compiled calls use.
            /// </summary>
            public IDriverDeployment CreateDriverDeployment() => this;

            /// <summary>
            /// Voltage.task becomes NI Voltage.task.
            /// </summary>
            public string FormatDriverTaskName(string taskName) => "NI " + taskName;

            /// <summary>
            /// With {"Rate":10}, this gives NI Voltage.task: {"Rate":10}.
            /// </summary>
            public string FormatDriverConfigurationString(string configuration, string formattedTaskName) => formattedTaskName + ": " + configuration;
        }

        /// <summary>A scope driver that keeps names and configurations as they are.</summary>
        [Export(typeof(IDriverFactory))]
        [ExportMetadata(nameof(IDriverFactoryInformation.InstrumentName), Scope)]
        [ExportMetadata(nameof(IDriverFactoryInformation.DriverName), "niScope")]
        public sealed class ScopeDriver : IDriverFactory
        {
            public INameValidator CreateNameValidator() => null;

            public IInstrument CreateInstrument(InstrumentManagerCreateParameters parameters) => null;

            /// <summary>
            /// Deployment is a DriverPlugin given only a library path; the test expects its names
            /// and configurations unformatted.
            /// </summary>
            public IDriverDeployment CreateDriverDeployment() => new DriverPlugin("niscope.dll");
        }
    }
}
