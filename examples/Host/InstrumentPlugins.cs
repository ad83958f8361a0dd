// The example host's instrument plug-ins and hardware: for each instrument it knows, the soft front panel, the driver
// and the factory that sets up a new task of it; the host's instrument manager over them, and its device manager
// with the devices given on the command line.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Document;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.SoftFrontPanel;
using NationalInstruments.SoftFrontPanel.Design;
using NationalInstruments.SourceModel.Envoys;

namespace Host
{
    /// <summary>An instrument's soft front panel as the host knows it, with its place in a unified task's layout.</summary>
    internal sealed class InstrumentPlugin : ISoftFrontPanel
    {
        public InstrumentPlugin(string shortName, string name, double weight, PanelPresentation presentations, bool supportsOfflineDevices)
        {
            ShortName = shortName;
            Name = name;
            Weight = weight;
            Presentations = presentations;
            SupportsOfflineDevices = supportsOfflineDevices;
        }

        public string ShortName { get; }

        public string Name { get; }

        public string ModelDefinitionType => InstrumentPlugins.Prefix + ShortName;

        public double Weight { get; }

        public PanelPresentation Presentations { get; }

        public bool SupportsOfflineDevices { get; }
    }

    internal static class InstrumentPlugins
    {
        public const string Prefix = "NationalInstruments.InstrumentFramework.";
        private const string Digital = Prefix + "Digital";
        private const string Scope = Prefix + "Scope";
        private const string Dmm = Prefix + "Dmm";
        private const string DCPower = Prefix + "DCPower";

        /// <summary>The digital pattern instrument shows only in the large panel; it needs its hardware.</summary>
        public static readonly InstrumentPlugin[] Instruments =
        {
            new InstrumentPlugin("Digital", "Digital Pattern", 1, PanelPresentation.LargePanel, false),
            new InstrumentPlugin("Scope", "Oscilloscope", 2, PanelPresentation.Large | PanelPresentation.Small, true),
            new InstrumentPlugin("Dmm", "DMM", 3, PanelPresentation.Large | PanelPresentation.Small, true),
            new InstrumentPlugin("DCPower", "Power Supply", 4, PanelPresentation.Large | PanelPresentation.Small, true),
        };

        public static IEnumerable<Type> Types => typeof(InstrumentPlugins).GetNestedTypes();

        /// <summary>
        /// Composes the host's instrument and device managers, its soft front panels, its device servers (only the local
        /// one) and its pin map service (no pin map); each device is NAME:INSTRUMENT, INSTRUMENT one of the short names.
        /// </summary>
        public static void ComposeHardware(CompositionHost host, IEnumerable<string> devices)
        {
            var drivers = host.Container.GetExports<IDriverFactory, IDriverFactoryInformation>().Select(d => d.Metadata);
            host.Container.ComposeExportedValue<IInstrumentManager>(new InstrumentManager(
                Instruments.Select(i => new InstrumentFactoryInformation(i.ModelDefinitionType, true, i.Presentations, i.Weight)),
                drivers.SelectMany(d => Instruments.Where(i => i.ModelDefinitionType == d.InstrumentName)
                    .Select(i => new DriverFactoryInformation(d.InstrumentName, d.DriverName, i.SupportsOfflineDevices)))));
            host.Container.ComposeExportedValue<ISoftFrontPanelProvider>(new SoftFrontPanelProvider(Instruments));
            var deviceManager = new UnifiedDeviceManager();
            host.Container.ComposeExportedValue<IGrpcDeviceServerManager>(new GrpcDeviceServerManager(Enumerable.Empty<GrpcDeviceServerIdentifier>(), deviceManager));
            host.Container.ComposeExportedValue<IPinMapService>(new PinMapService());
            foreach (var device in devices.Select(d => d.Split(':')))
            {
                var instrument = Instruments.SingleOrDefault(i => i.ShortName == device[1]) ?? throw new ArgumentException($"Unknown instrument {device[1]}.");
                deviceManager.Devices.Add(new DeviceDescriptor(device[0]) { SfpNames = { [instrument.ModelDefinitionType] = instrument.Name } });
            }
            host.Container.ComposeExportedValue(deviceManager);
        }

        /// <summary>A driver that sets up new tasks only: it deploys and creates no instrument.</summary>
        public class DriverFactory : IDriverFactory
        {
            public INameValidator CreateNameValidator() => null;

            public IDriverDeployment CreateDriverDeployment() => null;

            public IInstrument CreateInstrument(InstrumentManagerCreateParameters parameters) => null;
        }

        [Export(typeof(IDriverFactory)), ExportMetadata("InstrumentName", Digital), ExportMetadata("DriverName", "niDigital")]
        public sealed class DigitalDriverFactory : DriverFactory
        {
        }

        [Export(typeof(IDriverFactory)), ExportMetadata("InstrumentName", Scope), ExportMetadata("DriverName", "niScope")]
        public sealed class ScopeDriverFactory : DriverFactory
        {
        }

        [Export(typeof(IDriverFactory)), ExportMetadata("InstrumentName", Dmm), ExportMetadata("DriverName", "niDMM")]
        public sealed class DmmDriverFactory : DriverFactory
        {
        }

        [Export(typeof(IDriverFactory)), ExportMetadata("InstrumentName", DCPower), ExportMetadata("DriverName", "niDCPower")]
        public sealed class DCPowerDriverFactory : DriverFactory
        {
        }

        [ExportEnvoyServiceFactory(typeof(IInitializeEnvoy)), BindsToModelDefinitionType(Digital)]
        public sealed class DigitalInitializeEnvoyFactory : BaseTaskInitializeEnvoyFactory
        {
        }

        [ExportEnvoyServiceFactory(typeof(IInitializeEnvoy)), BindsToModelDefinitionType(Scope)]
        public sealed class ScopeInitializeEnvoyFactory : BaseTaskInitializeEnvoyFactory
        {
        }

        [ExportEnvoyServiceFactory(typeof(IInitializeEnvoy)), BindsToModelDefinitionType(Dmm)]
        public sealed class DmmInitializeEnvoyFactory : BaseTaskInitializeEnvoyFactory
        {
        }

        [ExportEnvoyServiceFactory(typeof(IInitializeEnvoy)), BindsToModelDefinitionType(DCPower)]
        public sealed class DCPowerInitializeEnvoyFactory : BaseTaskInitializeEnvoyFactory
        {
        }
    }
}
