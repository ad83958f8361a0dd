using System.Collections.Generic;
using System.Collections.ObjectModel;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework.Document.Resources;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// View model listing the devices discovered by the unified device manager.
    /// </summary>
    public sealed class UnifiedDeviceManagerDiagnosticViewModel : BaseViewModel, IUnifiedDeviceDiscoveryObserver
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnifiedDeviceManagerDiagnosticViewModel" /> class.
        /// </summary>
        /// <param name="host">The host.</param>
        public UnifiedDeviceManagerDiagnosticViewModel(ICompositionHost host)
        {
            UnifiedDeviceManager = host.GetSharedExportedValue<UnifiedDeviceManager>();

            DiscoveredDevices = new ObservableCollection<IDeviceDescriptor>();
        }

        /// <summary>
        /// Gets the window title.
        /// </summary>
        /// <value>
        /// The window title.
        /// </value>
        public string WindowTitle { get; } = NationalInstruments.InstrumentFramework.Document.Resources.Strings.UnifiedDeviceManagerDiagnosticView;

        /// <summary>
        /// Gets the initial width.
        /// </summary>
        /// <value>
        /// The initial width.
        /// </value>
        public double InitialWidth { get; } = 840;

        /// <summary>
        /// Gets the initial height.
        /// </summary>
        /// <value>
        /// The initial height.
        /// </value>
        public double InitialHeight { get; } = 240;

        /// <summary>
        /// Gets the discovered devices.
        /// </summary>
        /// <value>
        /// The discovered devices.
        /// </value>
        public ObservableCollection<IDeviceDescriptor> DiscoveredDevices { get; }

        private UnifiedDeviceManager UnifiedDeviceManager { get; set; }

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        public void InitializeViewModel()
        {
            // AddObserver returns the devices already known, so devices found before the window
            // opened are listed too.
            DiscoveredDevices.AddRange(UnifiedDeviceManager.AddObserver(this));
        }

        /// <summary>
        /// Finalizes the view model.
        /// </summary>
        public void FinalizeViewModel()
        {
            UnifiedDeviceManager.RemoveObserver(this);
        }

        /// <summary>
        /// These callbacks change an ObservableCollection bound to the view, so they are expected
        /// on the UI thread.
        /// </summary>
        void IUnifiedDeviceDiscoveryObserver.OnAddDevices(IReadOnlyList<IDeviceDescriptor> addedDevices)
        {
            DiscoveredDevices.AddRange(addedDevices);
        }

        void IUnifiedDeviceDiscoveryObserver.OnRemoveDevices(IReadOnlyList<IDeviceDescriptor> removedDevices)
        {
            // Removing a device not in the list does nothing, so repeated or unknown removals are
            // harmless.
            foreach (var device in removedDevices)
            {
                DiscoveredDevices.Remove(device);
            }
        }

        /// <summary>
        /// Rename and update are ignored; the list only follows additions and removals.
        /// </summary>
        void IUnifiedDeviceDiscoveryObserver.OnRenameDevices(IReadOnlyList<IDeviceDescriptor> renamedDevices, IReadOnlyList<string> oldNames, IReadOnlyList<string> newNames)
        {
        }

        void IUnifiedDeviceDiscoveryObserver.OnUpdateDevices(IReadOnlyList<IDeviceDescriptor> updatedDevices)
        {
        }
    }
}
