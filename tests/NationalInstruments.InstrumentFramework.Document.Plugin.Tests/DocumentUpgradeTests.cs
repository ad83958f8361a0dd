/*
 * Checks how saved source files are upgraded to the current task schema. Upgrade runs the host's
 * namespace schemas over a whole file, while Mutate drives a single mutation forward on an element
 * tree and returns whether it changed anything. Files are built from a versioned Namespace element
 * plus content, and task configurations are JSON written escaped into a Configuration attribute;
 * Configuration reads the one task back and parses that JSON. The tests cover a full upgrade from
 * the older namespace, a full upgrade of an 18.5 file, files of other namespaces that must pass
 * unchanged, and cases where single JSON mutations must report no change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NationalInstruments.InstrumentFramework.Document.Plugin.Tests
{
    public class DocumentUpgradeTests
    {
        /// <summary>
        /// Current and older task namespaces; a full upgrade moves Task elements from the second
        /// into the first.
        /// </summary>
        private const string Sfp = "http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel";
        private const string LegacySfp = "http://www/ni.com/SoftFrontPanel";

        private static XElement Upgrade(XElement file) =>
            SourceFile.Upgrade(file, TestHost.Compose().Container.GetExportedValues<NamespaceSchema>());

        private static XElement File(string ns, string version, params object[] content) =>
            new XElement("SourceFile", new XElement("Namespace", new XAttribute("Name", ns), new XAttribute("Version", version)), content);

        /// <summary>
        /// The configuration is escaped as saved attribute content; Configuration below unescapes
        /// it before parsing.
        /// </summary>
        private static XElement Task(string ns, JObject configuration, string driver = "niScope") =>
            new XElement(XName.Get("Task", ns), new XAttribute("DriverName", driver),
                new XAttribute("Configuration", DataValueSerializer.EscapeStringForXmlContent(configuration.ToString())));

        /// <summary>
        /// Single fails unless the file holds exactly one Task in the given namespace.
        /// </summary>
        private static JObject Configuration(XElement file, string ns = Sfp) =>
            JObject.Parse(DataValueSerializer.UnescapeStringFromXmlContent(file.Descendants(XName.Get("Task", ns)).Single().Attribute("Configuration").Value));

        private static string Version(XElement file, string ns) =>
            file.Elements("Namespace").Single(e => (string)e.Attribute("Name") == ns).Attribute("Version").Value;

        private static bool Mutate(IXmlMutation mutation, XElement root)
        {
            // Only the change flag is returned; the second output of MutateForward is discarded.
            return mutation.MutateForward(ref root, out _);
        }

        [Fact]
        public void ALegacyTaskBecomesACurrentTask()
        {
            var task = Task(LegacySfp, JObject.Parse(@"{ ""Category"": ""Sensor Measurement"", ""Coupling"": ""AC"", ""IEPE Excitation Current"": 0.004,
                ""Trigger Settings"": { ""Start Trigger Type"": ""Digital Edge"", ""Start Trigger Source"": ""PFI0"",
                ""Start Trigger Active Configuration"": { ""Start Trigger Edge"": ""Rising"" } } }"), "DAQmx");
            // DeviceNames is expected to be dropped, and the Fgen panel is expected to become
            // AnalogOutput.
            task.Add(new XAttribute("DeviceNames", "Dev1"), new XAttribute("Panel", "NationalInstruments.InstrumentFramework.Fgen"));

            // Upgraded where numbers are written with a decimal comma.
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE, 0.004 would be written as 0,004, so the numeric checks below catch any
            // culture-dependent writing of numbers.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            XElement file;
            try
            {
                file = Upgrade(File(LegacySfp, "1.0.0d0", task));
            }
            finally
            {
                // Restored in finally so that a failing upgrade does not leave other tests running
                // in de-DE.
                CultureInfo.CurrentCulture = culture;
            }

            var upgraded = file.Element(XName.Get("Task", Sfp));
            Assert.Equal("22.2.0d0", Version(file, Sfp));
            Assert.Null(upgraded.Attribute("DeviceNames"));
            Assert.Equal("NationalInstruments.InstrumentFramework.AnalogOutput", (string)upgraded.Attribute("Panel"));
            Assert.NotNull(upgraded.Element(XName.Get("TaskDependencyContent", Sfp)));
            var configuration = Configuration(file);
            // Category Sensor Measurement is expected to map to Analog Input.
            Assert.Equal("Analog Input", (string)configuration["Category"]);
            // Plain values become objects holding CurrentValue; the number also gains a
            // supported-values entry keyed by its text, 0.004.
            Assert.Equal("AC", (string)configuration["Coupling"]["CurrentValue"]);
            Assert.Equal(0.004, (double)configuration["IEPE Excitation Current"]["CurrentValue"]);
            Assert.Equal(0.004, (double)configuration["IEPE Excitation Current"]["SupportedEnumValueInformationPairs"]["0.004"]);
            // Start-trigger keys move under Start Trigger Settings and lose their Start prefix.
            var start = configuration["Trigger Settings"]["Start Trigger Settings"];
            Assert.Equal("Digital Edge", (string)start["Trigger Type"]["CurrentValue"]);
            Assert.Equal("Rising", (string)start["Trigger Active Configuration"]["Trigger Edge"]);
        }

        [Fact]
        public void ATaskOf18_5GetsTheLaterConfigurationShapesAndLosesItsAggregates()
        {
            var configuration = JObject.Parse(@"{ ""Instrument Configuration"": {
                ""Cursor"": { ""Cursor Enabled"": true, ""Cursor Type"": ""Time"", ""Cursor One"": { ""Cursor Source"": ""ch0"", ""Cursor Time"": 1 }, ""Cursor Two"": { ""Cursor Source"": ""ch1"", ""Cursor Time"": 2 } },
                ""Channels"": [ { ""Voltage Plot Visible"": true, ""Current Plot Visible"": false, ""Transient Response"": ""Fast"" } ] },
                ""Sweep Graph Configuration"": [ { ""Axis Identifier"": ""Current"" } ] }");
            // An envoy holding two aggregate tasks, which the upgrade is expected to remove
            // entirely.
            var aggregateOwner = new XElement("Envoy", new XElement(XName.Get("AggregateTask", Sfp)), new XElement(XName.Get("AggregateTask", Sfp)));

            var file = Upgrade(File(Sfp, "18.5.0f0", Task(Sfp, configuration), aggregateOwner));

            Assert.Empty(file.Elements("Envoy"));
            var upgraded = Configuration(file)["Instrument Configuration"];
            // Cursor One and Cursor Two become Cursor 1 and Cursor 2 inside a Cursor Collection; a
            // time cursor gets no Cursor Y Value.
            Assert.Equal(2.0, (double)upgraded["Cursor Collection"]["Cursor 2"]["Cursor Time"]);
            Assert.Null(upgraded["Cursor Collection"]["Cursor 1"]["Cursor Y Value"]);
            var channel = upgraded["Channels"][0];
            // Transient Response moves into its own object, and each plot flag becomes Is Plot
            // Visible under its SMU reading, with Current kept false as saved.
            Assert.Equal("Fast", (string)channel["Transient Response Configuration"]["Transient Response Mode"]);
            Assert.False((bool)channel["SMU Measurement Readback Strategy"]["SMU Amperage"]["Is Plot Visible"]);
            Assert.Null(channel["Voltage Plot Visible"]);
            // The bare axis identifier Current is expanded to the channel form with its units.
            Assert.Equal("SweepChannelCurrent (A)", (string)Configuration(file)["Sweep Graph Configuration"][0]["Axis Identifier"]);
        }

        [Theory]
        [InlineData("http://www.ni.com/InstrumentFramework/Document/SourceModel/UnifiedSoftFrontPanel", "1.0.0d0")]
        [InlineData("http://www.ni.com/InstrumentFramework/PinMap", "21.3.0d0")]
        public void UnifiedTaskAndPinMapFilesAtTheirVersionLoadUnchanged(string ns, string version)
        {
            // Content carrying a JSON value, compared deeply after the upgrade to show it is
            // unchanged.
            var content = new XElement(XName.Get("Definition", ns), new XAttribute("Value", "{}"));

            var file = Upgrade(File(ns, version, content));

            Assert.Equal(version, Version(file, ns));
            Assert.True(XNode.DeepEquals(content, file.Element(content.Name)));
        }

        [Fact]
        public void CursorMutationLeavesTasksWithoutAKnownCursorAlone()
        {
            var mutation = new CursorConfigurationJsonMutation();
            var noCursor = JObject.Parse(@"{ ""Instrument Configuration"": { ""Channels"": [] } }");
            var unknownMode = JObject.Parse(@"{ ""Instrument Configuration"": { ""Cursor"": { ""Cursor Enabled"": true, ""Cursor Type"": ""Phase"" } } }");
            var disabled = JObject.Parse(@"{ ""Instrument Configuration"": { ""Cursor"": { ""Cursor Enabled"": false, ""Cursor Type"": ""Time"" } } }");

            // Without a Cursor object, no change is reported.
            Assert.False(Mutate(mutation, new XElement("Root", Task(Sfp, noCursor))));
            var unknown = new XElement("Root", Task(Sfp, unknownMode));
            // The unknown cursor type Phase gives no change, and the Cursor object is left in
            // place.
            Assert.False(Mutate(mutation, unknown));
            Assert.NotNull(Configuration(unknown)["Instrument Configuration"]["Cursor"]);
            var off = new XElement("Root", Task(Sfp, disabled));
            // A disabled cursor is still converted, but only into a collection holding Cursors
            // Enabled.
            Assert.True(Mutate(mutation, off));
            Assert.Equal(new[] { "Cursors Enabled" }, ((JObject)Configuration(off)["Instrument Configuration"]["Cursor Collection"]).Properties().Select(p => p.Name));
        }

        [Fact]
        public void PlotVisibilityMovesOnlyWithBothFlagsAndKeepsNewerSettings()
        {
            var mutation = new SourceAndSampleChannelPlotVisibilityJsonMutation();
            var oneFlag = JObject.Parse(@"{ ""Instrument Configuration"": { ""Channels"": [ { ""Voltage Plot Visible"": true } ] } }");
            var partlyUpgraded = JObject.Parse(@"{ ""Instrument Configuration"": { ""Channels"": [ { ""Voltage Plot Visible"": true, ""Current Plot Visible"": true,
                ""Waveform Acquisition Configuration"": { ""Waveform Voltage Plot Visible"": false } } ] } }");

            // With only the voltage flag present, nothing moves.
            Assert.False(Mutate(mutation, new XElement("Root", Task(Sfp, oneFlag))));
            var file = new XElement("Root", Task(Sfp, partlyUpgraded));
            // With both flags present, the existing Waveform Voltage Plot Visible false is kept,
            // and the voltage flag lands under SMU Voltage.
            Assert.True(Mutate(mutation, file));
            var channel = Configuration(file)["Instrument Configuration"]["Channels"][0];
            Assert.False((bool)channel["Waveform Acquisition Configuration"]["Waveform Voltage Plot Visible"]);
            Assert.True((bool)channel["SMU Measurement Readback Strategy"]["SMU Voltage"]["Is Plot Visible"]);
            Assert.Null(channel["Current Plot Visible"]);
        }

        [Fact]
        public void ValueMutationsReportNoChangeWhenNothingMatches()
        {
            var unknownCategory = new XElement("Root", Task(LegacySfp, JObject.Parse(@"{ ""Category"": ""Digital Input"" }")));
            var otherEnum = new XElement("Root", Task(Sfp, JObject.Parse(@"{ ""Trigger Source"": ""PFI0"" }")));
            var noTransient = new XElement("Root", Task(Sfp, JObject.Parse(@"{ ""Channels"": [ { ""Name"": ""ch0"" } ] }")));
            var otherDriver = new XElement("Root", Task(Sfp, new JObject(), "niDMM"));
            // The enum mutation is taken from the task schema's own mutation list, which must
            // contain exactly one of that type.
            var taskMutations = new TaskNamespaceSchema().Mutations.ToList();

            // Digital Input has no mapping, so Category stays as it was.
            Assert.False(Mutate(new InstrumentCategoryJsonMutation(), unknownCategory));
            Assert.Equal("Digital Input", (string)Configuration(unknownCategory, LegacySfp)["Category"]);
            // A Trigger Source of PFI0 gives this mutation nothing to change.
            Assert.False(Mutate(taskMutations.OfType<EnumCoercibleAttributeJsonMutation>().Single(), otherEnum));
            // A channel without Transient Response is left alone.
            Assert.False(Mutate(new TransientResponseConfigurationJsonMutation(), noTransient));
            // A niDMM task gets no TaskDependencyContent, unlike the DAQmx task in the legacy
            // upgrade test.
            Assert.False(Mutate(new AddTaskDependencyContentMutation(), otherDriver));
            Assert.Empty(otherDriver.Descendants(XName.Get("TaskDependencyContent", Sfp)));
        }
    }
}
