/*
 * Builds the unified task's panel layout: which soft front panel (SFP) types get a container, in
 * which section, and which devices fill each container. CreateLayoutInformation dispatches on the
 * creation mode. Auto, Explicit and Debug first narrow the host's Dc devices through
 * GetDevicesForLayout, then order their SFP types by weight through GetOrderedSfpTypesForLayout.
 * CreateUnifiedTaskLayoutInformationWithOneLargeInstrument then places one type in the large
 * section and up to four in the small section. Picker and CommandLine take a layout the caller
 * already built. Each path ends by handing the layout and the task envoy to
 * PanelEnvoyCreator.Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.FeatureToggles;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.MocCommon;
using NationalInstruments.SoftFrontPanel;
using NationalInstruments.SoftFrontPanel.Design;
using NationalInstruments.SourceModel.Envoys;
using static NationalInstruments.InstrumentFramework.Constants;
using static NationalInstruments.InstrumentFramework.Constants.InstrumentCreation;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Stateless; every input comes from the composition host or the arguments, so each call builds
    /// a fresh layout.
    /// </summary>
    internal static class UnifiedTaskLayoutFactory
    {
        /// <summary>
        /// Caps the small-panel section: after the large panel is chosen, only the next four
        /// eligible SFP types get containers, and any further ones are dropped.
        /// </summary>
        private const int NumberOfSmallPanels = 4;
        /// <summary>
        /// Product names treated as plain power supplies. When every device that supports the Vps
        /// type has one of these names, Vps is placed below Dmm and RFSigGen in the ordering.
        /// </summary>
        private static readonly IEnumerable<string> _powerSupplies = new[]
        {
            "PXI-4110",
            "PXIe-4112",
            "PXIe-4113"
        };

        /// <summary>
        /// The SFP types that the layout places above the Vps panel whatever their weight (see
        /// GetOrderedSfpTypesForLayout).
        /// </summary>
        private static readonly IEnumerable<string> _prioritizedSfpTypes = new[]
        {
            "NationalInstruments.InstrumentFramework.Dmm",
            "NationalInstruments.InstrumentFramework.RFSigGen"
        };

        /// <summary>
        /// Yields exactly one LargePanel section and one SmallPanelWide section, in that order.
        /// CreateUnifiedTaskLayoutInformationWithOneLargeInstrument finds each with Single, so
        /// adding a second section of either presentation would make it throw.
        /// </summary>
        public static UnifiedTaskLayoutInformation CreateEmptyLayoutInformation()
        {
            return new UnifiedTaskLayoutInformation(new[]
            {
                new SectionLayoutInformation(PanelPresentation.LargePanel),
                new SectionLayoutInformation(PanelPresentation.SmallPanelWide)
            });
        }

        /// <summary>
        /// Whether the layout gives the SFP type priority (over the Vps panel).
        /// </summary>
        internal static bool IsSfpTypePrioritized(string sfpType) => _prioritizedSfpTypes.Contains(sfpType);

        public static UnifiedTaskLayoutInformation CreateLayoutInformation(
            ICompositionHost host,
            Envoy unifiedTaskEnvoy,
            string selectedInstrumentName,
            IEnumerable<string> selectedDeviceNames,
            UnifiedTaskLayoutCreationMode layoutCreationMode,
            UnifiedTaskLayoutInformation layoutInformation)
        {
            // Modes outside the five listed throw NotImplementedException, so a new mode needs its
            // own case here.
            switch (layoutCreationMode)
            {
                case UnifiedTaskLayoutCreationMode.Auto:
                case UnifiedTaskLayoutCreationMode.Explicit:
                    {
                        // Auto and Explicit share the layout step and differ only in how
                        // GetDevicesForLayout picks devices.
                        var devices = GetDevicesForLayout(host, selectedInstrumentName, selectedDeviceNames, layoutCreationMode);
                        return CreateAutoLayout(host, unifiedTaskEnvoy, devices, selectedInstrumentName);
                    }
                case UnifiedTaskLayoutCreationMode.Debug:
                    {
                        var devices = GetDevicesForLayout(host, selectedInstrumentName, selectedDeviceNames, layoutCreationMode);
                        return CreateDebugLayout(host, unifiedTaskEnvoy, devices, selectedInstrumentName);
                    }
                case UnifiedTaskLayoutCreationMode.Picker:
                case UnifiedTaskLayoutCreationMode.CommandLine:
                    // These modes keep the caller's layout information unchanged; only the panel
                    // envoys are created from it.
                    return CreatePickerLayout(host, unifiedTaskEnvoy, layoutInformation);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Narrows allDevices in stages, each stage keeping its result only when that result is
        /// non-empty. Example in Auto mode with no instrument and NoSelectedDevices: a local
        /// simulated device A and a remote real device B give local {A}; with no valid pin map, the
        /// hardware filter finds nothing real and returns {A}.
        /// </summary>
        internal static IEnumerable<IDeviceDescriptor> GetDevicesForLayout(
            string selectedInstrumentName,
            IEnumerable<string> selectedDeviceNames,
            UnifiedTaskLayoutCreationMode layoutCreationMode,
            IEnumerable<IDeviceDescriptor> allDevices,
            IPinMapService pinMapService,
            GrpcDeviceServerIdentifier defaultServer)
        {
            // The demo-mode toggle skips all device discovery, so the layout gets no devices and
            // later falls back to instrument types alone.
            if (IFConvertersFeatureToggles.IsForceDemoModeEnabled)
            {
                return Enumerable.Empty<IDeviceDescriptor>();
            }

            if (layoutCreationMode == UnifiedTaskLayoutCreationMode.Explicit)
            {
                // Matches the first selected device name case-insensitively under the current
                // culture, and needs at least one selected name. The device must also support the
                // selected instrument.
                var explicitlySelectedDevices = allDevices
                    .Where(device => string.Equals(device.DeviceName, selectedDeviceNames.First(), StringComparison.CurrentCultureIgnoreCase))
                    .Where(device => device.SupportedSfpTypes.Contains(selectedInstrumentName))
                    .ToList();
                // Only an unambiguous single match is used directly. Zero or several matches fall
                // through to the general filtering below.
                if (explicitlySelectedDevices.Count == 1)
                {
                    return explicitlySelectedDevices;
                }
            }

            var devices = Enumerable.Empty<IDeviceDescriptor>();
            // A selected instrument wins over device names. NoSelectedDevices is compared by
            // reference, so only that exact instance means "all devices". An empty list of a
            // different instance filters down to nothing.
            if (selectedInstrumentName != "")
            {
                devices = allDevices.Where(device => device.SupportedSfpTypes.Contains(selectedInstrumentName));
            }
            else if (selectedDeviceNames == NoSelectedDevices)
            {
                devices = allDevices;
            }
            else
            {
                devices = allDevices.Where(descriptor => selectedDeviceNames.Contains(descriptor.DeviceName));
            }

            // Auto mode prefers local devices. Only when none are local and the default server is
            // remote does it narrow to that server's devices, and only if that server has any.
            if (layoutCreationMode == UnifiedTaskLayoutCreationMode.Auto)
            {
                var localDevices = devices.Where(x => !x.Server.IsRemote);
                if (localDevices.Any())
                {
                    devices = localDevices;
                }
                else if (defaultServer.IsRemote)
                {
                    var defaultServerDevices = devices.Where(x => x.Server == defaultServer);
                    if (defaultServerDevices.Any())
                    {
                        devices = defaultServerDevices;
                    }
                }
            }

            // With a valid pin map, devices also named in the pin map take precedence, in their
            // original order. When none overlap, the pin map is ignored.
            if (pinMapService.FileIsValid)
            {
                var matchingDevices = devices.Select(device => device.DeviceName).ToList().Intersect(pinMapService.Devices);
                var devicesInBothPinMapAndTask = new List<IDeviceDescriptor>();

                foreach (var device in devices)
                {
                    if (matchingDevices.Contains(device.DeviceName))
                    {
                        devicesInBothPinMapAndTask.Add(device);
                    }
                }

                if (devicesInBothPinMapAndTask.Any())
                {
                    return devicesInBothPinMapAndTask;
                }
            }

            // Real hardware is preferred over simulated devices. If every remaining device is
            // simulated, the simulated ones are returned rather than an empty set.
            var hardware = devices.Where(device => !device.IsSimulated);
            if (!hardware.Any())
            {
                return devices;
            }

            return hardware;
        }

        /// <summary>
        /// Returns the SFP types to show, ordered by weight. A selected instrument yields just that
        /// one type. An empty result is replaced by the fallback types, so callers get at least one
        /// entry unless the fallback is empty too.
        /// </summary>
        internal static IEnumerable<SoftFrontPanelLayoutInfo> GetOrderedSfpTypesForLayout(
            IInstrumentManager instrumentManager,
            IEnumerable<IDeviceDescriptor> devicesForLayout,
            string selectedInstrumentName)
        {
            IList<SoftFrontPanelLayoutInfo> sfpTypesForLayout = new List<SoftFrontPanelLayoutInfo>();

            bool SfpTypesContain(string sfpName) =>
                sfpTypesForLayout.Any(sfpLayoutInfo => sfpLayoutInfo.SfpType == sfpName);

            // Removes the Vps entry and reinserts a freshly built one directly after sfpName. Both
            // lookups assume their entries exist, which the callers check first.
            void MoveVpsBelow(string sfpName)
            {
                var vpsIndex = sfpTypesForLayout.FindIndex(sfpLayoutInfo =>
                    sfpLayoutInfo.SfpType == "NationalInstruments.InstrumentFramework.Vps");
                sfpTypesForLayout.RemoveAt(vpsIndex);
                // The target index is looked up after the removal, because removing Vps from
                // before the target shifts the target's index down by one.
                var sfpNameIndex = sfpTypesForLayout.FindIndex(sfpLayoutInfo =>
                    sfpLayoutInfo.SfpType == sfpName);
                sfpTypesForLayout.Insert(
                    sfpNameIndex + 1,
                    CreateSoftFrontPanelLayoutInfo(instrumentManager, "NationalInstruments.InstrumentFramework.Vps"));
            }

            if (!string.IsNullOrEmpty(selectedInstrumentName))
            {
                sfpTypesForLayout.Add(CreateSoftFrontPanelLayoutInfo(instrumentManager, selectedInstrumentName));
            }
            else
            {
                sfpTypesForLayout = GetOrderedSfpTypesForLayout(instrumentManager, devicesForLayout);
            }

            if (SfpTypesContain("NationalInstruments.InstrumentFramework.Vps"))
            {
                // True also when no device supports Vps, for example when Vps came from the
                // selected instrument name. Distinct and Except only compare product names.
                var doesVpsSupportOnlyPowerSuppliesForVps = !devicesForLayout
                    .Where(device => device.SupportedSfpTypes.Contains("NationalInstruments.InstrumentFramework.Vps"))
                    .Select(device => device.ProductName)
                    .Distinct()
                    .Except(_powerSupplies)
                    .Any();

                if (doesVpsSupportOnlyPowerSuppliesForVps && SfpTypesContain("NationalInstruments.InstrumentFramework.Dmm"))
                {
                    MoveVpsBelow("NationalInstruments.InstrumentFramework.Dmm");
                }

                // Runs after the Dmm move. When both Dmm and RFSigGen are present, Vps ends up
                // directly below RFSigGen. Example: [Vps, Dmm, RFSigGen] becomes [Dmm, Vps,
                // RFSigGen], then [Dmm, RFSigGen, Vps].
                if (doesVpsSupportOnlyPowerSuppliesForVps && SfpTypesContain("NationalInstruments.InstrumentFramework.RFSigGen"))
                {
                    MoveVpsBelow("NationalInstruments.InstrumentFramework.RFSigGen");
                }

            }

            if (sfpTypesForLayout.Count == 0)
            {
                sfpTypesForLayout.AddRange(
                    GetFallbackSfpTypesForLayoutBasedOnSelectedInstrument(instrumentManager, selectedInstrumentName));
            }

            return sfpTypesForLayout;
        }

        /// <summary>
        /// Example with six ordered types A to F, none large-only: A goes to the large section, B
        /// to E go to the small section, and F is dropped. If C alone were large-only, C would be
        /// large and A, B, D, E small.
        /// </summary>
        internal static UnifiedTaskLayoutInformation CreateUnifiedTaskLayoutInformationWithOneLargeInstrument(
            ICompositionHost host,
            IEnumerable<SoftFrontPanelLayoutInfo> orderedSfpLayoutInfos,
            IEnumerable<IDeviceDescriptor> devicesForLayout)
        {
            var unifiedTaskLayoutInfo = CreateEmptyLayoutInformation();

            var largePanelSection = unifiedTaskLayoutInfo.Sections.Single(sectionLayoutInformation =>
                sectionLayoutInformation.PanelPresentation == PanelPresentation.LargePanel);
            var smallPanelSection = unifiedTaskLayoutInfo.Sections.Single(sectionLayoutInformation =>
                sectionLayoutInformation.PanelPresentation == PanelPresentation.SmallPanelWide);

            // An empty ordering leaves both sections without containers.
            if (orderedSfpLayoutInfos.Any())
            {
                var bestSfpLayoutForLargePanel = GetSfpLayoutInfoForLargePanel(orderedSfpLayoutInfos);

                AddContainerForInstrument(host, largePanelSection, bestSfpLayoutForLargePanel.SfpType, devicesForLayout);

                var largePanelExclusiveSoftFrontPanelLayoutInfos = GetLargePanelOnlySfpLayoutInfos(orderedSfpLayoutInfos);
                // Only the first large-only type is placed. The rest are logged and are also kept
                // out of the small section below.
                if (largePanelExclusiveSoftFrontPanelLayoutInfos.HasMoreThan(1))
                {
                    var errorMessage = "There are multiple soft front panels that only support large panel presentation. " +
                        "Only the first panel will be placed to the large panel, the rest will be ignored.";
                    Log.ReportErrorInternal(0, errorMessage);
                }

                // Keeps the weight order. Besides the large-panel choice, every large-only type is
                // excluded before the cap of NumberOfSmallPanels is applied.
                foreach (var layout in orderedSfpLayoutInfos.Except(bestSfpLayoutForLargePanel.ToEnumerable()).Except(largePanelExclusiveSoftFrontPanelLayoutInfos).Take(NumberOfSmallPanels))
                {
                    AddContainerForInstrument(host, smallPanelSection, layout.SfpType, devicesForLayout);
                }
            }

            return unifiedTaskLayoutInfo;
        }

        /// <summary>
        /// Gathers each SFP type that its factory marks as supporting the unified layout, once, in
        /// the order devices first list it. OrderBy is stable, so types of equal weight keep that
        /// order.
        /// </summary>
        private static IList<SoftFrontPanelLayoutInfo> GetOrderedSfpTypesForLayout(IInstrumentManager instrumentManager, IEnumerable<IDeviceDescriptor> devicesForLayout)
        {
            var addedSfps = new HashSet<string>();
            var sfpLayoutInfos = new List<SoftFrontPanelLayoutInfo>();

            foreach (var device in devicesForLayout)
            {
                var supportedSfpTypes = device.SupportedSfpTypes.ToList();
                if (supportedSfpTypes.Count == 0)
                {
                    continue;
                }

                foreach (var sfpType in supportedSfpTypes)
                {
                    var instrumentInfo = instrumentManager.GetInstrumentFactoryInformation(sfpType);
                    // A null factory lookup counts as unsupported. HashSet.Add returning false
                    // skips a type already added by an earlier device.
                    if (instrumentInfo?.SupportsUnifiedLayout == true && addedSfps.Add(sfpType))
                    {
                        sfpLayoutInfos.Add(CreateSoftFrontPanelLayoutInfo(instrumentManager, sfpType));
                    }
                }
            }

            return sfpLayoutInfos.OrderBy(sfpLayoutInfo => sfpLayoutInfo.Weight).ToList();
        }

        /// <summary>
        /// Used only when the main ordering is empty.
        /// </summary>
        private static IOrderedEnumerable<SoftFrontPanelLayoutInfo> GetFallbackSfpTypesForLayoutBasedOnSelectedInstrument(
            IInstrumentManager instrumentManager,
            string selectedInstrumentName)
        {
            // Without a selected instrument, offers every instrument that supports the unified
            // layout and whose name also appears among drivers that support offline devices,
            // ordered by weight.
            if (selectedInstrumentName == "")
            {
                var instruments = instrumentManager
                    .GetAllInstrumentFactoryInformation()
                    .Where(factoryInfo => factoryInfo.SupportsUnifiedLayout);
                var drivers = instrumentManager
                    .GetAllDriverFactoryInformation()
                    .Where(driverInfo => driverInfo.SupportsOfflineDevices);
                return instruments
                    .Select(info => info.InstrumentName)
                    .Intersect(drivers.Select(driverInfo => driverInfo.InstrumentName))
                    .Select(instrumentName => CreateSoftFrontPanelLayoutInfo(instrumentManager, instrumentName))
                    .OrderBy(sfpLayoutInfo => sfpLayoutInfo.Weight);
            }
            else
            {
                // With a selected instrument, the fallback is that single type, wrapped so it has
                // the same ordered return type.
                return CreateSoftFrontPanelLayoutInfo(instrumentManager, selectedInstrumentName).ToEnumerable()
                    .OrderBy(sfpLayoutInfo => sfpLayoutInfo.Weight);
            }
        }

        /// <summary>
        /// Expects factory information to exist for sfpType; its supported presentations and weight
        /// are copied into the layout info.
        /// </summary>
        private static SoftFrontPanelLayoutInfo CreateSoftFrontPanelLayoutInfo(
            IInstrumentManager instrumentManager,
            string sfpType)
        {
            var instrumentInfo = instrumentManager.GetInstrumentFactoryInformation(sfpType);
            return new SoftFrontPanelLayoutInfo(
                sfpType,
                instrumentInfo.SupportedPanelPresentations,
                instrumentInfo.Weight);
        }

        private static UnifiedTaskLayoutInformation CreateAutoLayout(
            ICompositionHost host,
            Envoy unifiedTaskEnvoy,
            IEnumerable<IDeviceDescriptor> devicesForLayout,
            string selectedInstrumentName)
        {
            var instrumentManager = host.GetSharedExportedValue<IInstrumentManager>();
            // The layout is built first and the envoys are created from it after, so
            // PanelEnvoyCreator sees the final container list.
            var orderedSfpLayoutInfos = GetOrderedSfpTypesForLayout(instrumentManager, devicesForLayout, selectedInstrumentName);
            var unifiedTaskLayoutInfo = CreateUnifiedTaskLayoutInformationWithOneLargeInstrument(host, orderedSfpLayoutInfos, devicesForLayout);
            PanelEnvoyCreator.Create(unifiedTaskLayoutInfo, unifiedTaskEnvoy);
            return unifiedTaskLayoutInfo;
        }

        private static UnifiedTaskLayoutInformation CreateDebugLayout(
            ICompositionHost host,
            Envoy unifiedTaskEnvoy,
            IEnumerable<IDeviceDescriptor> devicesForLayout,
            string selectedInstrumentName)
        {
            var instrumentManager = host.GetSharedExportedValue<IInstrumentManager>();
            var unifiedDeviceManager = host.GetSharedExportedValue<UnifiedDeviceManager>();
            // Same as the auto layout, except that SFP types with no debuggable devices registered
            // in the device manager are dropped before panels are chosen.
            var orderedSfpLayoutInfos = GetOrderedSfpTypesForLayout(instrumentManager, devicesForLayout, selectedInstrumentName)
                .Where(x => unifiedDeviceManager.DebuggableDevicesBySfpType.ContainsKey(x.SfpType)).ToList();
            var unifiedTaskLayoutInfo = CreateUnifiedTaskLayoutInformationWithOneLargeInstrument(host, orderedSfpLayoutInfos, devicesForLayout);
            PanelEnvoyCreator.Create(unifiedTaskLayoutInfo, unifiedTaskEnvoy);
            return unifiedTaskLayoutInfo;
        }

        private static UnifiedTaskLayoutInformation CreatePickerLayout(
            ICompositionHost host,
            Envoy unifiedTaskEnvoy,
            UnifiedTaskLayoutInformation layoutInformation)
        {
            PanelEnvoyCreator.Create(layoutInformation, unifiedTaskEnvoy);
            return layoutInformation;
        }

        private static SoftFrontPanelLayoutInfo GetSfpLayoutInfoForLargePanel(IEnumerable<SoftFrontPanelLayoutInfo> orderedSfpLayoutInfos)
        {
            // Prefers the first large-only type, otherwise takes the lightest type. Needs a
            // non-empty sequence, which the caller checks with Any.
            return GetLargePanelOnlySfpLayoutInfos(orderedSfpLayoutInfos).FirstOrDefault() ?? orderedSfpLayoutInfos.First();
        }

        private static IEnumerable<SoftFrontPanelLayoutInfo> GetLargePanelOnlySfpLayoutInfos(IEnumerable<SoftFrontPanelLayoutInfo> orderedSfpLayoutInfos)
        {
            // Only entries whose supported presentations equal exactly LargePanel count.
            return orderedSfpLayoutInfos.Where(sfpLayout => sfpLayout.SupportedPresentations == PanelPresentation.LargePanel);
        }

        private static void AddContainerForInstrument(
            ICompositionHost host,
            SectionLayoutInformation sectionLayoutInformation,
            string modelDefinitionType,
            IEnumerable<IDeviceDescriptor> deviceDescriptors)
        {
            // The container's display name comes from the first device supporting the type.
            // Without such a device, it comes from the soft front panel provider.
            var descriptorForModelDefType =
                deviceDescriptors.FirstOrDefault(x => x.SupportedSfpTypes.Contains(modelDefinitionType));
            var sfpName = descriptorForModelDefType != null ?
                          descriptorForModelDefType.SfpNameForSfpType(modelDefinitionType) :
                          GetSfpNameFromModelDefinitionType(host, modelDefinitionType);
            var container = sectionLayoutInformation.AddNewContainerInColumn(modelDefinitionType, sfpName);
            var pinMapService = host.GetActivePinMapService();
            // Every device that supports the type is added to this one container, each with the
            // same active pin map service.
            foreach (var deviceItem in deviceDescriptors.Where(x => x.SupportedSfpTypes.Contains(modelDefinitionType)))
            {
                container.AddItem(new DeviceLayoutInformation(deviceItem, modelDefinitionType, pinMapService));
            }
        }

        private static string GetSfpNameFromModelDefinitionType(ICompositionHost host, string modelDefinitionType)
        {
            // Reads Value on each provider entry until the first whose model definition type
            // matches. With no match, the name is an empty string.
            var softFrontPanel =
                host.GetSharedExportedValue<ISoftFrontPanelProvider>().SoftFrontPanels.FirstOrDefault(
                    lazy => lazy.Value.ModelDefinitionType == modelDefinitionType);
            return softFrontPanel == default ? string.Empty : softFrontPanel.Value.Name;
        }

        private static IEnumerable<IDeviceDescriptor> GetDevicesForLayout(
            ICompositionHost host,
            string selectedInstrumentName,
            IEnumerable<string> selectedDeviceNames,
            UnifiedTaskLayoutCreationMode layoutCreationMode)
        {
            var unifiedDeviceManager = host.GetSharedExportedValue<UnifiedDeviceManager>();
            // Debug mode draws from debuggable devices, other modes from all devices. Both are
            // limited to Dc devices before filtering.
            var allDevices = layoutCreationMode == UnifiedTaskLayoutCreationMode.Debug ?
                unifiedDeviceManager.DebuggableDevices.Where(device => device.DeviceType == DeviceType.Dc) :
                unifiedDeviceManager.Devices.Where(device => device.DeviceType == DeviceType.Dc);
            var pinMapService = host.GetActivePinMapService();
            var defaultServer = host.GetSharedExportedValue<IGrpcDeviceServerManager>().DefaultServer;
            // Gathers the host services so that the overload doing the filtering takes only plain
            // inputs.
            return GetDevicesForLayout(selectedInstrumentName, selectedDeviceNames, layoutCreationMode, allDevices, pinMapService, defaultServer);
        }
    }
}
