/*
 * Finds RIO, VST and mmWave devices among the local hardware manager's items and appends any not
 * already listed to a caller's collection. Both public overloads call one generic method, passing
 * a creator and an alias selector, so the same detection fills either a list of alias strings or a
 * list of device creation information objects. Detection collects RIO entries, then mmWave
 * entries, then removes every device whose alias an mmWave entry names as its associated device.
 * Any exception during detection is caught, and the caller is told that no new devices were found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.SystemApi;
using ManagedHardwareManager = NationalInstruments.SystemApi.Hardware.HardwareManager;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Detect RIO, mmWave, or any other devices not listed as VISA or TCP/IP devices (INSTR/SOCKET resources).
    /// </summary>
    public static class SupplementalDeviceDetection
    {
        /// <summary>
        /// An mmWave device is skipped when its associated model-and-alias text contains any of
        /// these substrings anywhere, compared case-sensitively.
        /// </summary>
        private static readonly IEnumerable<string> UnsupportedCompositeDeviceConfigurations = new List<string>
        {
            "Incorrect", "Not Configured", "Ext. Digitizer", "Ext. LO", "Not Specified"
        };

        /// <summary>
        /// Holds a detected device's alias, its hardware manager GUID and the aliases of devices
        /// associated with it. Those associated aliases are later removed from the detection
        /// result.
        /// </summary>
        private class DeviceInfo
        {
            public DeviceInfo(string deviceAlias, Guid deviceGuid)
            {
                this.DeviceAlias = deviceAlias;
                this.DeviceGuid = deviceGuid;
                // Starts with an empty list so that FilterAssociatedChildDevices can flatten every
                // entry's associated aliases without a null check.
                this.AssociatedAliasList = new List<string>();
            }

            public DeviceInfo(string deviceAlias, Guid deviceGuid, List<string> associatedAliasList)
            {
                this.DeviceAlias = deviceAlias;
                this.DeviceGuid = deviceGuid;
                this.AssociatedAliasList = associatedAliasList;
            }

            public string DeviceAlias { get; private set; }

            public Guid DeviceGuid { get; private set; }

            public IEnumerable<string> AssociatedAliasList { get; private set; }
        }

        /// <summary>
        /// For existing device list with TDMF information, detect any implicit device and add to the list.
        /// </summary>
        /// <param name="deviceCreationInformationList">Device list with TDMF device creation information</param>
        /// <returns>True if there are <i>new</i> devices detected and added to device list.</returns>
        public static bool TryAddDetectedDevicesToList(ICollection<IDeviceCreationInformation> deviceCreationInformationList)
        {
            // Existing entries are matched to detected devices by their DeviceName.
            return TryAddDetectedDevicesToList(deviceCreationInformationList, 
                (localhostManager, deviceInfo) => CreateDeviceInformation(localhostManager, deviceInfo),
                x => x.DeviceName);
        }

        /// <summary>
        /// For existing device list with device aliases, detect any implicit device and add to the list.
        /// </summary>
        /// <param name="deviceList">Device list with device aliases</param>
        /// <returns>True if there are <i>new</i> devices detected and added to device list.</returns>
        public static bool TryAddDetectedDevicesToList(ICollection<string> deviceList)
        {
            // Here each entry is itself the alias, so the selector returns it unchanged.
            return TryAddDetectedDevicesToList(deviceList,
                (localhostManager, deviceInfo) => CreateDeviceAlias(localhostManager, deviceInfo),
                x => x);
        }

        /// <summary>
        /// Duplicates are judged only by alias text, using case-sensitive string equality. Each
        /// added device joins deviceList, so later detected devices are checked against it too, and
        /// an alias detected twice is added once.
        /// </summary>
        private static bool TryAddDetectedDevicesToList<T>(ICollection<T> deviceList,
            Func<ManagedHardwareManager, DeviceInfo, T> newDeviceCreator,
            Func<T, string> getDeviceAlias)
        {
            bool hasNewDevices = false;
            try
            {
                var localhostManager = ManagedHardwareManager.LocalInstance;
                // Wait a little while the existing devices are refreshed, proceed without device refresh
                // if aborted. We want to make sure the newly added devices exist, but don't want to hold 
                // the UI for too long.
                localhostManager.RefreshAllTask.Wait(500);

                // DetectDevices builds its whole list before this loop runs, so adding to
                // deviceList does not change what is being enumerated.
                foreach (var deviceInfo in DetectDevices(localhostManager))
                {
                    if (deviceList.Any(existingDevice =>
                        getDeviceAlias(existingDevice) == deviceInfo.DeviceAlias) == false)
                    {
                        // Each new device is created by the caller's creator, either as the plain
                        // alias or as full creation information read from the hardware manager.
                        deviceList.Add(newDeviceCreator(localhostManager, deviceInfo));
                        hasNewDevices = true;
                    }
                }
            }
            catch (Exception)
            {
                // Hardware manager is not available; report no new devices.
            }

            return hasNewDevices;
        }

        private static string CreateDeviceAlias(ManagedHardwareManager localhostManager, DeviceInfo deviceInfo)
        {
            return deviceInfo.DeviceAlias;
        }

        private static IDeviceCreationInformation CreateDeviceInformation(ManagedHardwareManager localhostManager, DeviceInfo deviceInfo)
        {
            // Reads the device's properties by GUID. A missing serial number or model name becomes
            // an empty string, a missing model number becomes 0 and a missing simulated flag
            // becomes false; the help source and sync domain are new default objects.
            var deviceInfoPropertyBag = localhostManager.GetItem(deviceInfo.DeviceGuid);
            var serialNumber = (string)deviceInfoPropertyBag.GetPropertyOrDefault(AttributeTag.SerialNumber, string.Empty);
            var productName = (string)deviceInfoPropertyBag.GetPropertyOrDefault(AttributeTag.ModelName, string.Empty);
            productName = OverrideProductName(productName);
            var productId = (uint)deviceInfoPropertyBag.GetPropertyOrDefault(AttributeTag.ModelNumber, 0u);
            var isSimulated = (bool)deviceInfoPropertyBag.GetPropertyOrDefault(AttributeTag.SimulatedVirtual, false);
            var helpSource = new HelpSource();
            return new DeviceCreationInformation(
                null, deviceInfo.DeviceAlias, helpSource, DeviceType.Interactive, productId, productName, serialNumber,
                isSimulated, new SyncDomainInfo());
        }

        private static IEnumerable<DeviceInfo> DetectDevices(ManagedHardwareManager localhostManager)
        {
            var deviceInfos = new List<DeviceInfo>();
            // RIO entries come before mmWave entries, and the filtering step keeps this order.
            deviceInfos.AddRange(CollectDeviceInfoForRIODevices(localhostManager));
            deviceInfos.AddRange(CollectDeviceInfoForMmWaveDevices(localhostManager));
            return FilterAssociatedChildDevices(deviceInfos);
        }

        private static IEnumerable<DeviceInfo> CollectDeviceInfoForRIODevices(ManagedHardwareManager manager)
        {
            var rioDeviceInfos = new List<DeviceInfo>();
            manager.ForEachItem((guid, bag) =>
            {
                var programName = (string)bag.GetProperty(AttributeTag.DriverProgName0);
                // Only items whose driver program name is exactly "ni-vst" or "ni-rio" are kept,
                // with the user alias as the device alias.
                if (programName == "ni-vst" || programName == "ni-rio")
                {
                    var deviceAlias = (string)bag.GetProperty(AttributeTag.DriverUserAlias0);
                    rioDeviceInfos.Add(new DeviceInfo(deviceAlias, guid));
                }
            });
            return rioDeviceInfos;
        }

        private static IEnumerable<DeviceInfo> CollectDeviceInfoForMmWaveDevices(ManagedHardwareManager manager)
        {
            var milliMeterWaveDeviceInfos = new List<DeviceInfo>();
            manager.ForEachItem((guid, bag) =>
            {
                if ((string)bag.GetProperty(AttributeTag.DriverProgName0) == "ni-mmwave")
                {
                    // An mmWave device is reported only when it has this tag and the tag's text
                    // passes IsSupportedCompositeConfiguration; its single associated alias is
                    // parsed from that same text.
                    var associatedModelAndAliasTag = (AttributeTag)0x12019000;
                    if (bag.ContainsProperty(associatedModelAndAliasTag))
                    {
                        var associatedModelAndAlias = bag.GetProperty(associatedModelAndAliasTag).ToString();
                        if (IsSupportedCompositeConfiguration(associatedModelAndAlias))
                        {
                            var deviceAlias = (string)bag.GetProperty(AttributeTag.DriverUserAlias0);
                            var associatedAlias = GetDeviceAliasOfAssociatedModelAndAlias(associatedModelAndAlias);
                            var associatedAliasList = new List<string> { associatedAlias };
                            milliMeterWaveDeviceInfos.Add(new DeviceInfo(deviceAlias, guid, associatedAliasList));
                        }
                    }
                }
            });
            return milliMeterWaveDeviceInfos;
        }

        private static bool IsSupportedCompositeConfiguration(string associatedModelAndAlias)
        {
            // Returns true only when none of the unsupported substrings appear in the text.
            return UnsupportedCompositeDeviceConfigurations.Any(invalidString => associatedModelAndAlias.Contains(invalidString)) == false;
        }

        private static string GetDeviceAliasOfAssociatedModelAndAlias(string associatedModelAndAlias)
        {
            // Takes everything after the first colon and strips double quotes: for example,
            // Model:"Dev2" becomes "Dev2" and then Dev2. With no colon, IndexOf returns -1, so
            // Substring(0) keeps the whole string.
            var compactModelAndAlias = associatedModelAndAlias.RemoveAllWhiteSpace();
            return compactModelAndAlias
                .Substring(compactModelAndAlias.IndexOf(':') + 1)
                .Replace("\"", string.Empty);
        }

        private static IEnumerable<DeviceInfo> FilterAssociatedChildDevices(ICollection<DeviceInfo> deviceInfos)
        {
            // This distinct alias sequence is lazy and is enumerated again for each device tested
            // below.
            var associatedAliasList =
                deviceInfos
                .SelectMany(deviceInfo => deviceInfo.AssociatedAliasList)
                .Distinct();

            // For example, if an mmWave entry lists Dev2 as associated and a RIO entry has the
            // alias Dev2, the RIO entry is dropped and the mmWave entry remains. ToList evaluates
            // the filter once, before the result is returned.
            return deviceInfos
                .Where(deviceInfo =>
                    associatedAliasList.Any(associatedAlias => associatedAlias.Equals(deviceInfo.DeviceAlias)) == false)
                .ToList();
        }

        private static string OverrideProductName(string productName)
        {
            // Model numbers are rewritten before the leading vendor prefix is stripped, for
            // example "NI 3622" becomes "5831".
            productName = productName.Replace("3622", "5831");
            // Both model replacements apply anywhere in the name, not only at its start.
            productName = productName.Replace("3621", "5830");
            // Only a leading "NI" is removed. A name without it only loses its leading whitespace.
            productName = (productName.StartsWith("NI") ? productName.Substring(2) : productName).TrimStart();
            return productName;
        }
    }
}
