using System.Linq;
using Task = System.Threading.Tasks.Task;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.InstrumentFramework.Document.Plugins;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.Plugins;
using Xunit;

namespace NationalInstruments.InstrumentFramework.Document.Plugin.Tests
{
    /// <summary>
    /// The instrument picker's items and containers as its view models hold them. The picker's own view model builds WPF
    /// grids on every layout change, so it does not load under Mono.
    /// </summary>
    public class InstrumentPickerTests
    {
        /// <summary>
        /// Model definition type used both for the container and as the key in the device's
        /// SfpNames, so test devices fit containers made by NewContainer.
        /// </summary>
        private const string Dmm = "NationalInstruments.InstrumentFramework.Dmm";

        /// <summary>
        /// Adds an empty Large section to the layout and returns a new DMM container in its column.
        /// The layout owns the container, so removing it shows up in ContainersInLayoutInformation.
        /// </summary>
        private static ContainerLayoutInformation NewContainer(UnifiedTaskLayoutInformation layout)
        {
            var section = SectionLayoutInformation.CreateEmptySection(PanelPresentation.Large);
            layout.AddSectionInformation(section);
            return section.AddNewContainerInColumn(Dmm, "DMM");
        }

        /// <summary>
        /// SfpNames maps the Dmm model to "DMM"; the applied layout reports that value as the
        /// device's PanelType.
        /// </summary>
        private static DeviceDescriptor Device(string name, GrpcDeviceServerIdentifier server, ulong slot)
        {
            var device = new DeviceDescriptor(name) { ProductName = "PXIe-4081", ChassisOrParentName = "PXI1", ChassisOrParentSlot = slot, Server = server, Presentations = PanelPresentation.Large };
            device.SfpNames[Dmm] = "DMM";
            return device;
        }

        [Fact]
        public void ADevicePanelIsListedUnderItsServerOrChassisWithItsSitesAndGoesIntoAContainerOfItsType()
        {
            var layout = new UnifiedTaskLayoutInformation();
            var container = NewContainer(layout);
            // Dev1's sites are { 2, -1, 0 }. The expected name lists them sorted as "Sites 0, 2,
            // System", with -1 shown as System. Dev2 has no entry, so its name shows no sites.
            var pinMap = new PinMapService { IsActive = true, SitesByDevice = { ["Dev1"] = new[] { 2, -1, 0 } } };
            var remote = new DeviceLayoutInformation(Device("Dev1", new GrpcDeviceServerIdentifier("bench1", 31763), 3), Dmm, pinMap);
            // Unlike Dev1, Dev2 uses the default server and this slot. It is expected with no
            // server, no identification number and under the not-under-a-chassis header.
            var local = new DeviceLayoutInformation(Device("Dev2", GrpcDeviceServerIdentifier.Default, 0xFFFFF001UL), Dmm, pinMap);
            container.AddItem(remote);

            var remoteItem = new DeviceLayoutInformationViewModel(remote, pinMap);
            var localItem = new DeviceLayoutInformationViewModel(local, pinMap);
            // For a remote device, the server name leads the display name and stands in as the
            // parent or group name in place of the chassis "PXI1".
            Assert.Equal(("bench1  ·  Sites 0, 2, System  ·  Dev1  ·  PXIe-4081", "bench1", "bench1", "3"),
                (remoteItem.DisplayName, remoteItem.ParentOrGroupName, remoteItem.ServerName, remoteItem.DisplayIdentificationNumber));
            Assert.Equal(("Dev2  ·  PXIe-4081", Strings.InstrumentPickerDeviceNotUnderAChassisGroupHeader, string.Empty, string.Empty),
                (localItem.DisplayName, localItem.ParentOrGroupName, localItem.ServerName, localItem.DisplayIdentificationNumber));
            // Compatibility follows the model type, not membership: Dev2 was never added but fits
            // the DMM container, and a Scope container refuses it.
            Assert.True(localItem.IsCompatible(container));
            Assert.False(localItem.IsCompatible(new ContainerLayoutInformation("Scope 1", "NationalInstruments.InstrumentFramework.Scope", "Oscilloscope")));
        }

        [Fact]
        public void TheRemoveButtonTakesThePanelOutOfItsContainerAndDropsTheEmptiedContainer()
        {
            var layout = new UnifiedTaskLayoutInformation();
            var container = NewContainer(layout);
            var pinMap = new PinMapService();
            var device = new DeviceLayoutInformation(Device("Dev1", GrpcDeviceServerIdentifier.Default, 2), Dmm, pinMap);
            container.AddItem(device);
            var containerViewModel = new PickerContainerLayoutInformationViewModel(container);
            var item = new DeviceLayoutInformationViewModel(device, pinMap);
            // Gives the item the container view models it can sit in.
            item.InitializeSupportedContainers(new[] { containerViewModel });

            containerViewModel.OnRemoveItemClicked(item);

            // Removing the only item clears its parent, marks it Unassigned, and takes the emptied
            // container out of the layout.
            Assert.Equal((null, LayoutAssignmentState.Unassigned), (device.Parent, device.LayoutAssignmentState));
            Assert.Empty(layout.ContainersInLayoutInformation);
        }

        [Fact]
        public void TheLayoutAppliedFromThePickerKeepsWhatEachPanelIsCreatedWith()
        {
            var layout = new UnifiedTaskLayoutInformation();
            var container = NewContainer(layout);
            var server = new GrpcDeviceServerIdentifier("bench1", 31763);
            var initializer = new NewPanelInitializer();
            // The non-default server is what makes this panel IsRemote in the assertions below.
            container.AddItem(new PickerLayoutInformation("Sweep", "Measurements", "sweep.v1", 0xFFFFF001UL, Dmm, initializer, "{\"Points\":10}", default, server));
            container.AddItem(new DeviceLayoutInformation(Device("Dev1", server, 2), Dmm, new PinMapService()));

            // The clone is what the picker applies. The panel's initializer must come through as
            // the same instance, not an equal one.
            var applied = layout.Clone().ContainersInLayoutInformation.Single().PickerLayoutInformations;

            var panel = applied.First();
            Assert.Equal(("Sweep", "{\"Points\":10}", true), (panel.DisplayName, panel.PanelConfiguration, panel.IsRemote));
            Assert.Same(initializer, panel.PanelInitializer);
            // The clone keeps item order and the DeviceLayoutInformation type, with its model,
            // panel type and presentations.
            var device = Assert.IsType<DeviceLayoutInformation>(applied.Last());
            Assert.Equal(("PXIe-4081", "DMM", PanelPresentation.Large), (device.Model, device.PanelType, device.SupportedPresentations));
        }

        [Fact]
        public async Task AddingARemoteConnectionChecksTheInputThenConnectsOrShowsTheFailure()
        {
            // Only "bench1:31763" answers; connecting to any other server fails.
            var manager = new GrpcDeviceServerManager(Enumerable.Empty<GrpcDeviceServerIdentifier>()) { AnsweringServers = { ["bench1:31763"] = Enumerable.Empty<IDeviceDescriptor>() } };
            var connections = 0;
            var viewModel = new AddRemoteHardwareConnectionViewModel(
                async (hostname, port) =>
                {
                    connections++;
                    return await manager.ConnectAsync(await GrpcDeviceServerIdentifier.CreateAsync(hostname, port, manager));
                },
                nameof(InstrumentPickerTests)) { IsShowing = true, Hostname = " ", Port = "70000" };

            await viewModel.ConnectAsync();
            Assert.Equal((Strings.AddRemoteHardwareConnectionInvalidHostnameText, Strings.AddRemoteHardwareConnectionInvalidPortText, 0),
                (viewModel.HostnameError, viewModel.PortError, connections));

            // Valid input for a server that doesn't answer leaves the dialog open, Disconnected,
            // with error text and a retry label.
            viewModel.Hostname = "bench2";
            viewModel.Port = "31763";
            await viewModel.ConnectAsync();
            Assert.Equal((RemoteConnectionStatus.Disconnected, Strings.AddRemoteHardwareConnectionErrorText, Strings.AddRemoteHardwareConnectionRetryButtonLabel, true),
                (viewModel.Status, viewModel.StatusText, viewModel.ConnectButtonLabel, viewModel.IsShowing));

            // Port stays "31763" from the step before. Success clears the hostname error, closes
            // the dialog and registers exactly one server, with id "host:port".
            viewModel.Hostname = "bench1";
            await viewModel.ConnectAsync();
            Assert.Equal((RemoteConnectionStatus.Connected, string.Empty, false), (viewModel.Status, viewModel.HostnameError, viewModel.IsShowing));
            Assert.Equal("bench1:31763", manager.GetAllServers().Single().UniqueId);
        }

        /// <summary>
        /// Does nothing; it is only checked for identity after Clone.
        /// </summary>
        private sealed class NewPanelInitializer : IPanelPluginInitializer
        {
            public void InitializeNewPanel(PanelInitializationInfo initializationInfo)
            {
            }
        }
    }
}
