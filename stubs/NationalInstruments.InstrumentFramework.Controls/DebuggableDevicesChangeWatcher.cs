// Stands in for the host framework's watcher of debuggable devices (NationalInstruments.InstrumentFramework.Design):
// while started, it polls the unified device manager at its interval (on the dispatcher of the thread that made it)
// and tells its observer of the devices, by SFP type, that joined or left a debugging session since the last poll.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace NationalInstruments.InstrumentFramework.Design
{
    public interface IDebuggableDevicesChangeObserver
    {
        void OnDebuggableDevicesFound(IDictionary<string, IEnumerable<IDeviceDescriptor>> foundDeviceDescriptorsBySfpType);

        void OnDebuggableDevicesLost(IDictionary<string, IEnumerable<IDeviceDescriptor>> lostDeviceDescriptorsBySfpType);
    }

    public sealed class DebuggableDevicesChangeWatcher
    {
        private readonly UnifiedDeviceManager _deviceManager;
        private readonly IDebuggableDevicesChangeObserver _observer;
        private readonly DispatcherTimer _timer;
        private IDictionary<string, IEnumerable<IDeviceDescriptor>> _lastDevices;

        public DebuggableDevicesChangeWatcher(UnifiedDeviceManager deviceManager, IDebuggableDevicesChangeObserver observer, double pollIntervalInMilliseconds)
        {
            _deviceManager = deviceManager;
            _observer = observer;
            _lastDevices = deviceManager.DebuggableDevicesBySfpType;
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(pollIntervalInMilliseconds) };
            _timer.Tick += (sender, e) => Poll();
        }

        public void Start() => _timer.Start();

        public void Stop() => _timer.Stop();

        public void Cleanup()
        {
            _timer.Stop();
            _lastDevices = null;
        }

        private void Poll()
        {
            var devices = _deviceManager.DebuggableDevicesBySfpType;
            var found = Difference(devices, _lastDevices);
            var lost = Difference(_lastDevices, devices);
            _lastDevices = devices;
            if (found.Any())
            {
                _observer.OnDebuggableDevicesFound(found);
            }
            if (lost.Any())
            {
                _observer.OnDebuggableDevicesLost(lost);
            }
        }

        private static IDictionary<string, IEnumerable<IDeviceDescriptor>> Difference(
            IDictionary<string, IEnumerable<IDeviceDescriptor>> devices, IDictionary<string, IEnumerable<IDeviceDescriptor>> others)
        {
            return devices.Select(pair => (pair.Key, Devices: pair.Value.Except(others.TryGetValue(pair.Key, out var other) ? other : Enumerable.Empty<IDeviceDescriptor>()).ToList()))
                .Where(entry => entry.Devices.Any())
                .ToDictionary(entry => entry.Key, entry => (IEnumerable<IDeviceDescriptor>)entry.Devices);
        }
    }
}
