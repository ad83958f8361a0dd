/*
 * Wraps one container layout and its hosted document editor. At construction it hooks a unified
 * task view model into the editor's menu and context-menu providers, and on cleanup it unhooks it.
 * Synchronization reads device identifiers from the editor's instrument and keeps those the
 * instrument's device manager resolves. Each becomes a DeviceLayoutInformation whose chassis and
 * SFP names come from the shared unified device manager when it knows the device. The result
 * replaces the container's picker layouts unless it is empty. Cleanup closes and disposes the
 * editor, and one variant also deletes the document's envoy in a user transaction.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.ProjectExplorer.Design;
using NationalInstruments.Semiconductor.Specifications;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    internal sealed class ContainerLayoutInformationViewModel
    {
        /// <summary>
        /// Kept so cleanup removes the same provider that construction added.
        /// </summary>
        private readonly UnifiedTaskViewModel _unifiedTaskViewModel;

        public ContainerLayoutInformationViewModel(ContainerLayoutInformation containerLayoutInformation, IHostedDocumentEditor documentEditor, UnifiedTaskViewModel unifiedTaskViewModel)
        {
            _unifiedTaskViewModel = unifiedTaskViewModel;
            ContainerLayoutInformation = containerLayoutInformation;
            DocumentEditor = documentEditor;
            // Must follow the DocumentEditor assignment, since it reads the editor's view model.
            InitializeMenuProviders(unifiedTaskViewModel);
        }

        public IHostedDocumentEditor DocumentEditor { get; }

        public ContainerLayoutInformation ContainerLayoutInformation { get; }

        /// <summary>
        /// Stays null when the edit control's view model is not a BaseDocumentEditControlViewModel;
        /// then cleanup skips the provider removal and synchronization finds no devices.
        /// </summary>
        public IInstrumentPanelsInstrumentViewModel? InstrumentPanelsInstrumentViewModel { get; private set; }

        public void CleanupEditorAndEmbeddedEnvoy()
        {
            // The document is captured before the editor is closed and disposed, so its envoy can
            // still be deleted afterwards; a null document skips the deletion.
            var document = DocumentEditor.Document;
            CleanupEditor();
            document?.Envoy.TransactionManager.TransactUser("Delete embedded definition reference", () => document.Envoy.Delete());
        }

        public void CleanupEditor()
        {
            InstrumentPanelsInstrumentViewModel?.MenuProvider.RemoveMenuDataProvider(_unifiedTaskViewModel);
            InstrumentPanelsInstrumentViewModel?.ContextMenuProvider.RemoveContextMenuDataProvider(_unifiedTaskViewModel);

            DocumentEditor.Close();
            DocumentEditor.Dispose();
        }

        public void SynchronizeDeviceLayoutInformation()
        {
            var deviceLayoutInformations = GetDeviceLayoutInformationsFromDevicesInInstrument();

            // An empty result, from no instrument view model or no resolvable devices, leaves the
            // existing picker layouts untouched instead of clearing them.
            if (!deviceLayoutInformations.Any())
                return;
            
            ContainerLayoutInformation.SynchronizePickerLayoutInformations(deviceLayoutInformations);
        }

        public void DeleteContainerLayout()
        {
            ContainerLayoutInformation.Parent.RemoveContainer(ContainerLayoutInformation);
        }

        private void InitializeMenuProviders(UnifiedTaskViewModel unifiedTaskViewModel)
        {
            if (!(DocumentEditor.EditControl.ViewModel is BaseDocumentEditControlViewModel baseDocumentEditControlViewModel))
                return;
            
            // The cast throws if the instrument view model does not implement
            // IInstrumentPanelsInstrumentViewModel, and then no providers are added.
            InstrumentPanelsInstrumentViewModel = (IInstrumentPanelsInstrumentViewModel)baseDocumentEditControlViewModel.InstrumentViewModel;
            InstrumentPanelsInstrumentViewModel.MenuProvider.AddMenuDataProvider(unifiedTaskViewModel);
            InstrumentPanelsInstrumentViewModel.ContextMenuProvider.AddContextMenuDataProvider(unifiedTaskViewModel);
        }

        private IEnumerable<DeviceLayoutInformation> GetDeviceLayoutInformationsFromDevicesInInstrument()
        {
            if (InstrumentPanelsInstrumentViewModel is null)
                return Enumerable.Empty<DeviceLayoutInformation>();

            var deviceLayoutInformations = new List<DeviceLayoutInformation>();
            var montanaDeviceIdInformations = GetDeviceIdInformations();

            var unifiedDeviceManager = InstrumentPanelsInstrumentViewModel.Host.GetSharedExportedValue<UnifiedDeviceManager>();
            foreach (var montanaDeviceId in montanaDeviceIdInformations)
            {
                // Identifiers the device manager cannot resolve are skipped without error.
                if (InstrumentPanelsInstrumentViewModel.Instrument.DeviceManager.TryGetDeviceInformation(montanaDeviceId, out IDeviceInformation? device))
                {
                    deviceLayoutInformations.Add(CreateDeviceLayoutInformationWithUpdatedParentChassisName(unifiedDeviceManager, device));
                }
            }

            return deviceLayoutInformations;
        }

        private IEnumerable<DeviceIdentificationInformation> GetDeviceIdInformations()
        {
            // Only reached after the caller's null check, which is why the null-forgiving operator
            // holds here.
            var instrument = InstrumentPanelsInstrumentViewModel!.Instrument;
            if (instrument.DeviceListInformation.SupportsOfflineDevices)
            {
                // With offline devices supported, the stored device list is used with duplicate
                // identifiers removed; otherwise the device manager's current list is used as is.
                return instrument.DeviceListInformation.DeviceIdentificationInformations.Distinct();
            }

            return instrument.DeviceManager.DeviceIdentificationInformations;
        }

        private DeviceLayoutInformation CreateDeviceLayoutInformationWithUpdatedParentChassisName(UnifiedDeviceManager unifiedDeviceManager, IDeviceInformation deviceInformation)
        {
            var chassisName = deviceInformation.ChassisOrParentName;
            var descriptor = unifiedDeviceManager.GetDeviceDescriptor(deviceInformation.Name, deviceInformation.Server);
            // A descriptor's chassis name wins over the device's own; without a descriptor, the
            // device's name stays and the SFP name below becomes null.
            if (descriptor != null)
                chassisName = descriptor.ChassisOrParentName;

            // Absent and remote-unavailable devices get their own assignment states; every other
            // presence maps to plain explicit assignment.
            return new DeviceLayoutInformation(
                chassisName,
                deviceInformation.Name,
                deviceInformation.ProductName,
                deviceInformation.ProductIdentifier,
                deviceInformation.BusType,
                deviceInformation.ChassisOrParentSlot,
                deviceInformation.IsSimulated,
                ContainerLayoutInformation.ModelDefinitionType,
                descriptor?.SfpNameForSfpType(ContainerLayoutInformation.ModelDefinitionType),
                default,
                PinMapServiceHelpers.GetActivePinMapService(InstrumentPanelsInstrumentViewModel.Host),
                deviceInformation.Server)
            {
                LayoutAssignmentState = deviceInformation.DevicePresence switch
                {
                    DevicePresence.Absent => LayoutAssignmentState.ExplicitlyAssignedAbsent,
                    DevicePresence.RemoteUnavailable => LayoutAssignmentState.ExplicitlyAssignedRemoteUnavailable,
                    _ => LayoutAssignmentState.ExplicitlyAssigned
                }
            };
        }
    }
}
