/*
 * Checks how a new unified task (.sfp) lays out instrument panels and their devices. Compose
 * builds a host with an instrument manager, soft front panels and a device manager listing the
 * devices described in a string. CreateUnifiedTask goes through the exported document type, as the
 * shell does. Layout checks that the embedded tasks match the layout's containers and renders the
 * sections as text. Further tests cover explicit selection, a given layout with a panel
 * initializer, and supplemental detection of devices from the hardware manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework.Document.Plugins;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.Shell;
using NationalInstruments.SoftFrontPanel;
using NationalInstruments.SoftFrontPanel.Design;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SystemApi;
using NationalInstruments.SystemApi.Hardware;
using Xunit;

namespace NationalInstruments.InstrumentFramework.Document.Plugin.Tests
{
    public class UnifiedTaskCreationTests
    {
        private const string Prefix = "NationalInstruments.InstrumentFramework.";

        /// <summary>The instruments by weight; the last two need their hardware.</summary>
        private static readonly string[] Instruments = { "Scope", "Dmm", "DCPower", "Fgen", "Digital", "Switch" };

        /// <summary>A host whose device manager lists the devices given as NAME:INSTRUMENT.</summary>
        private static CompositionHost Compose(string devices)
        {
            var host = TestHost.Compose(typeof(InstrumentInitializeEnvoyFactory));
            // Each instrument's weight is its index, from Scope 0 to Switch 5. The driver flag is
            // true only for weights below 4, so Digital and Switch get false.
            host.Container.ComposeExportedValue<IInstrumentManager>(new InstrumentManager(
                Instruments.Select((name, weight) => new InstrumentFactoryInformation(Prefix + name, true, PanelPresentation.Large | PanelPresentation.Small, weight)),
                Instruments.Select((name, weight) => new DriverFactoryInformation(Prefix + name, "ni" + name, weight < 4))));
            host.Container.ComposeExportedValue<ISoftFrontPanelProvider>(new SoftFrontPanelProvider(Instruments.Select(name => new SoftFrontPanelOf(name))));
            host.Container.ComposeExportedValue<IGrpcDeviceServerManager>(new GrpcDeviceServerManager(Enumerable.Empty<GrpcDeviceServerIdentifier>()));
            host.Container.ComposeExportedValue<IPinMapService>(new PinMapService());
            var deviceManager = new UnifiedDeviceManager();
            // Splits on spaces, skipping empty tokens, and each token must hold a colon. For
            // example, D1:Fgen makes device D1 whose Fgen panel name is "Fgen panel".
            foreach (var device in devices.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(d => d.Split(':')))
            {
                deviceManager.Devices.Add(new DeviceDescriptor(device[0]) { SfpNames = { [Prefix + device[1]] = device[1] + " panel" } });
            }
            host.Container.ComposeExportedValue(deviceManager);
            return host;
        }

        /// <summary>Creates a new .sfp through the exported document type, as the shell does.</summary>
        private static Envoy CreateUnifiedTask(CompositionHost host, UnifiedEnvoyCreateOptions options = null)
        {
            var createInfo = EnvoyCreateInfo.CreateForNew(UnifiedTask.DefinitionType, "New.sfp");
            if (options != null)
            {
                // When given, the options choose the layout mode, the selected devices and,
                // optionally, a ready layout.
                createInfo.AttachService(options);
            }
            // The document handle is disposed on return, but its envoy is still returned.
            using (var file = host.GetSharedExportedValues<IDocumentType>().OfType<BaseUnifiedTaskDocumentType>().Single().AddNewEnvoy(null, createInfo))
            {
                return file.Envoy;
            }
        }

        /// <summary>
        /// The layout's sections as "Large: Dmm panel(D1,D2) | Small: ..." (each container's type with the devices its task
        /// starts with), after checking that the task embeds one task per container, saved under the container's identifier.
        /// </summary>
        private static string Layout(Envoy envoy)
        {
            var unifiedTask = (UnifiedTask)envoy.ReferenceDefinition;
            var tasks = envoy.GetEmbeddedDefinitions<TaskDefinition>().ToList();
            // Containers and embedded tasks must agree in order on identifier, instrument and
            // panel size.
            Assert.Equal(
                new UnifiedTaskLayoutInformation(unifiedTask.LayoutInformation).ContainersInLayoutInformation.Select(c => (c.Identifier, c.ModelDefinitionType, c.PanelPresentation)),
                tasks.Select(t => (t.ReferencingEnvoy.Name.Last, t.InstrumentName, t.PanelPresentation)));
            // Maps each task's identifier to its startup device names in parentheses, empty when
            // it has none. For example, two Dmm devices give "(D2,D7)".
            var devices = tasks.ToDictionary(t => t.ReferencingEnvoy.Name.Last, t => t.StartupDevices.Any() ? $"({string.Join(",", t.StartupDevices.Select(d => d.Name))})" : "");
            return string.Join(" | ", unifiedTask.UnifiedTaskLayoutInformation.Sections.Select(section => (section.PanelPresentation == PanelPresentation.Large ? "Large: " : "Small: ")
                + string.Join(", ", section.Columns.SelectMany(column => column.Containers).Select(c => c.Type + devices[c.Identifier]))));
        }

        /// <summary>
        /// With no devices, placeholders appear in weight order for the instruments whose driver
        /// flag is true. A lone Fgen device fills the large section. With every kind found, Scope
        /// (weight 0) is large, the Dmms share one panel, and Switch falls past the fourth small
        /// slot.
        /// </summary>
        [Theory]
        [InlineData("", "Large: Scope | Small: Dmm, DCPower, Fgen")]
        [InlineData("D1:Fgen", "Large: Fgen panel(D1) | Small: ")]
        [InlineData("D1:Switch D2:Dmm D3:DCPower D4:Fgen D5:Digital D6:Scope D7:Dmm", "Large: Scope panel(D6) | Small: Dmm panel(D2,D7), DCPower panel(D3), Fgen panel(D4), Digital panel(D5)")]
        public void ANewUnifiedTaskLaysOutTheDevicesFoundOneLargeAndUpToFourSmall(string devices, string expected)
        {
            var envoy = CreateUnifiedTask(Compose(devices));

            Assert.Equal(expected, Layout(envoy));
        }

        [Fact]
        public void ExplicitModeLaysOutOnlyTheSelectedDevices()
        {
            // Explicit mode with only D2 selected ignores D1's Scope and D3's Dmm.
            var options = new UnifiedEnvoyCreateOptions(UnifiedTaskLayoutCreationMode.Explicit, new[] { "D2" }, null);

            var envoy = CreateUnifiedTask(Compose("D1:Scope D2:Dmm D3:Dmm"), options);

            Assert.Equal("Large: Dmm panel(D2) | Small: ", Layout(envoy));
        }

        [Fact]
        public void AGivenLayoutIsKeptAndEachPanelIsSetUpByItsInitializer()
        {
            // A hand-built layout: a Dmm container holding device D1 in the first section, and a
            // Dmm container holding a plug-in picker in the last.
            var layout = UnifiedTaskLayoutFactory.CreateEmptyLayoutInformation();
            var initializer = new RecordingInitializer();
            layout.Sections.First().AddNewContainerInColumn(Prefix + "Dmm", "DMM")
                .AddItem(new DeviceLayoutInformation(new DeviceDescriptor("D1") { SfpNames = { [Prefix + "Dmm"] = "DMM" } }, Prefix + "Dmm", new PinMapService()));
            layout.Sections.Last().AddNewContainerInColumn(Prefix + "Dmm", "DMM").AddItem(new PickerLayoutInformation { Name = "Plug-in", PanelInitializer = initializer });

            // Picker mode keeps this exact layout object, and D2's Scope is not added to it.
            var envoy = CreateUnifiedTask(Compose("D2:Scope"), new UnifiedEnvoyCreateOptions(UnifiedTaskLayoutCreationMode.Picker, new[] { "D2" }, layout));

            Assert.Same(layout, ((UnifiedTask)envoy.ReferenceDefinition).UnifiedTaskLayoutInformation);
            Assert.Equal("Large: DMM(D1) | Small: DMM", Layout(envoy));
            // The picker's initializer receives the last embedded task, the one in the small
            // section.
            Assert.Equal((envoy.GetEmbeddedDefinitions<TaskDefinition>().Last(), PanelPresentation.Small), (initializer.Info.Definition, initializer.Info.PanelPresentation));
        }

        [Fact]
        public void SupplementalDetectionAddsTheNewRioAndMmWaveDevicesButNotTheirChildren()
        {
            // Program names come from the hardware at run time: they are equal to the literals, not the same strings.
            string ProgramName(string driver) => string.Join("-", "ni", driver);
            // Registers a hardware item under a new id, with the driver program name and user
            // alias added to the given properties.
            void Add(string alias, string driver, params (AttributeTag, object)[] properties) => HardwareManager.LocalInstance.AddItem(Guid.NewGuid(),
                properties.Concat(new[] { (AttributeTag.DriverProgName0, (object)ProgramName(driver)), (AttributeTag.DriverUserAlias0, alias) }).ToDictionary(p => p.Item1, p => p.Item2));
            Add("RIO1", "rio", (AttributeTag.ModelName, "NI PXIe-7846R"), (AttributeTag.ModelNumber, 0x7846u), (AttributeTag.SerialNumber, "01A2"));
            Add("mmWave1", "mmwave", (AttributeTag.ModelName, "NI PXIe-3622 UNIT"), ((AttributeTag)0x12019000, "mmWave Head : \"VST1\""));
            Add("VST1", "vst");
            Add("RIO0", "rio");
            Add("DMM1", "dmm");
            // The list already holds RIO0, so the detected RIO0 item must not be added a second
            // time.
            var devices = new List<IDeviceCreationInformation> { new DeviceCreationInformation(null, "RIO0", null, DeviceType.Interactive, 0, "", "", false, null) };
            // A refresh still running after half a second (a slow machine) does not hold the detection back.
            HardwareManager.LocalInstance.RefreshAllTask = new System.Threading.Tasks.TaskCompletionSource<bool>().Task;

            // Returns true because devices were added. The refresh task is set back to a completed
            // one afterwards.
            Assert.True(SupplementalDeviceDetection.TryAddDetectedDevicesToList(devices));
            HardwareManager.LocalInstance.RefreshAllTask = System.Threading.Tasks.Task.CompletedTask;

            // New entries follow RIO0 in the order they were added. RIO1 takes its product id
            // 0x7846 and its model name without the leading "NI ". VST1 and DMM1 are not added.
            Assert.Equal(new[] { ("RIO0", 0u, ""), ("RIO1", 0x7846u, "PXIe-7846R"), ("mmWave1", 0u, "PXIe-5831 UNIT") },
                devices.Cast<DeviceCreationInformation>().Select(d => (d.DeviceName, d.ProductId, d.ProductName)));
            // With RIO0, RIO1 and mmWave1 already listed, nothing is added and the call returns
            // false.
            Assert.False(SupplementalDeviceDetection.TryAddDetectedDevicesToList(devices.Select(d => d.DeviceName).ToList()));
        }

        private sealed class SoftFrontPanelOf : ISoftFrontPanel
        {
            public SoftFrontPanelOf(string name)
            {
                Name = name;
            }

            public string Name { get; }

            /// <summary>
            /// The panel's type is the instrument's full name, matching the instrument factories
            /// registered in Compose.
            /// </summary>
            public string ModelDefinitionType => Prefix + Name;
        }

        private sealed class RecordingInitializer : IPanelPluginInitializer
        {
            public PanelInitializationInfo Info { get; private set; }

            /// <summary>
            /// Keeps the last info, so the test can check which task and panel size the initializer
            /// received.
            /// </summary>
            public void InitializeNewPanel(PanelInitializationInfo initializationInfo) => Info = initializationInfo;
        }

        [ExportEnvoyServiceFactory(typeof(IInitializeEnvoy))]
        [BindsToModelDefinitionType(Prefix + "Scope"), BindsToModelDefinitionType(Prefix + "Dmm"), BindsToModelDefinitionType(Prefix + "DCPower")]
        [BindsToModelDefinitionType(Prefix + "Fgen"), BindsToModelDefinitionType(Prefix + "Digital"), BindsToModelDefinitionType(Prefix + "Switch")]
        public sealed class InstrumentInitializeEnvoyFactory : EnvoyServiceFactory
        {
            /// <summary>
            /// One factory binds all six instrument types, so every container's task is initialized
            /// with the same driver name.
            /// </summary>
            protected override EnvoyService CreateService() => new TaskInitializeEnvoy("driver");
        }
    }
}
