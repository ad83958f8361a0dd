using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.InstrumentFramework.Resources;
using NationalInstruments.Semiconductor.Specifications;
using System.Collections.Generic;
using System.Linq;
using Strings = NationalInstruments.InstrumentFramework.Document.Resources.Strings;
using InstrumentFrameworkStrings = NationalInstruments.InstrumentFramework.Resources.Strings;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Device view model for instrument picker.
    /// </summary>
    public class DeviceLayoutInformationViewModel : PickerLayoutInformationViewModel
    {
        private readonly IPinMapService _pinMapService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceLayoutInformationViewModel" /> class.
        /// </summary>
        /// <param name="deviceLayoutInformation">The device layout information.</param>
        /// <param name="pinMapService">Pin map service for getting pin sites.</param>
        public DeviceLayoutInformationViewModel(DeviceLayoutInformation deviceLayoutInformation, IPinMapService pinMapService) : base(deviceLayoutInformation)
        {
            DeviceLayoutInformation = deviceLayoutInformation;
            _pinMapService = pinMapService;
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        public string Model => DeviceLayoutInformation.Model;

        /// <summary>
        /// Gets the productId.
        /// </summary>
        public ulong ProductIdentifier => DeviceLayoutInformation.ProductIdentifier;

        /// <summary>
        /// Gets a value indicating whether the device is the master of the devices its panel takes in; the picker lists
        /// masters first.
        /// </summary>
        public bool IsMaster => ExpansionSupport == ExpansionSupportType.Master;

        /// <summary>
        /// Gets the device slot number.
        /// </summary>
        public int Index => DeviceLayoutInformation.Index;

        /// <summary>
        /// Gets or sets the group name.
        /// </summary>
        public override string ParentOrGroupName
        {
            get
            {
                // A device on a non-default server is grouped under that server's name, ahead of
                // the chassis or parent name.
                if(DeviceLayoutInformation.Server != GrpcDeviceServerIdentifier.Default)
                {
                    return DeviceLayoutInformation.Server.DisplayName;
                }

                // Devices with an invalid slot number share one common group header instead of
                // their parent name.
                return IsInvalidSlotNumber ? Strings.InstrumentPickerDeviceNotUnderAChassisGroupHeader : DeviceLayoutInformation.ParentOrGroupName;
            }
            set
            {
                // Only a real change is written and notified, so repeated updates with the same
                // name raise no extra events.
                if (DeviceLayoutInformation.ParentOrGroupName != value)
                {
                    DeviceLayoutInformation.ParentOrGroupName = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether this device has external session usage.
        /// </summary>
        public bool HasExternalSession
        {
            get => DeviceLayoutInformation.HasExternalSession;
            set
            {
                if(DeviceLayoutInformation.HasExternalSession != value)
                {
                    DeviceLayoutInformation.HasExternalSession = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public override string DisplayName => CreateDisplayName();

        /// <summary>
        /// Gets the instrument filter category.
        /// </summary>
        public string InstrumentFilterCategory => DeviceLayoutInformation.DeviceFilterCategory;

        /// <summary>
        /// Gets the device layout information.
        /// </summary>
        public DeviceLayoutInformation DeviceLayoutInformation { get; }

        /// <summary>
        /// Updates the device layout information.
        /// </summary>
        /// <param name="deviceDescriptor">The device descriptor.</param>
        public void UpdateDeviceLayoutInformation(IDeviceDescriptor deviceDescriptor)
        {
            // Refreshes chassis placement and the panel data for the current ModelDefinitionType
            // from the descriptor.
            ParentOrGroupName = deviceDescriptor.ChassisOrParentName;
            IdentificationNumber = deviceDescriptor.ChassisOrParentSlot;
            ExpansionSupport = deviceDescriptor.SupportsExpansionForSfpType(ModelDefinitionType);
            PanelType = deviceDescriptor.SfpNameForSfpType(ModelDefinitionType);
            SpecializedModelInformation = deviceDescriptor.SpecializedSfpForSfpType(ModelDefinitionType);
            SupportedPresentations = deviceDescriptor.PresentationsForSfpType(ModelDefinitionType);

            //update the layout to assigned once the mapping information is updated
            if (LayoutAssignmentState == LayoutAssignmentState.Missing)
            {
                LayoutAssignmentState = LayoutAssignmentState.Assigned;
            }
        }
        
        /// <summary>
        /// Builds the sites prefix, sorted ascending, with -1 shown as the system pin site at the
        /// end; for sites 2, -1, 0 the list becomes 0, 2, then the system site label.
        /// </summary>
        private static string GetFormattedPinSites(IList<int> pinSites)
        {
            string formattedSites = InstrumentFrameworkStrings.Sites;
            List<string> sites = pinSites.OrderBy(x => x).Select(x => x.ToString()).ToList();

            if (pinSites.Contains(-1))
            {
                // Remove drops just the first "-1" entry; the system label is appended after the
                // numeric sites.
                sites.Remove(((-1).ToString()));
                sites.Add(InstrumentFrameworkStrings.SystemPinSite);
            }
            
            
            formattedSites += string.Join(InstrumentFrameworkStrings.ItemSeparator, sites);

            return formattedSites;
        }
        
        private string CreateDisplayName()
        {
            // Base form is "Name  ·  Model".
            string deviceText = Name + "  ·  " + Model;
            List<int> pinSites = DeviceLayoutInformation.PinSites.ToList();
            
            // Pin sites are prefixed only while the pin map service is active and the device has
            // at least one site.
            if (_pinMapService.IsActive && pinSites.Any())
            {
                deviceText = GetFormattedPinSites(pinSites) + "  ·  " + deviceText;
            }

            // The server name goes in front last, so it ends up leftmost: server, then sites, then
            // name and model.
            if (DeviceLayoutInformation.LayoutAssignmentState == LayoutAssignmentState.Assigned && 
                DeviceLayoutInformation.Server != GrpcDeviceServerIdentifier.Default)
            {
                deviceText = DeviceLayoutInformation.Server.DisplayName + "  ·  " + deviceText;
            }

            return deviceText;
        }
    }
}
