// Stands in for the host's system API hardware manager (NationalInstruments.SystemApi): the hardware items of the
// local system, each a bag of attribute values by tag, as the caller adds them; they are held in memory, so a
// refresh of them has finished unless one still running is set. A property not in the bag reads as null, or as the
// default asked for.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NationalInstruments.SystemApi
{
    public enum AttributeTag
    {
        SerialNumber,
        ModelName,
        ModelNumber,
        SimulatedVirtual,
        DriverProgName0,
        DriverUserAlias0
    }

    public sealed class HardwarePropertyBag
    {
        private readonly IDictionary<AttributeTag, object> properties;

        public HardwarePropertyBag(IDictionary<AttributeTag, object> properties)
        {
            this.properties = properties;
        }

        public bool ContainsProperty(AttributeTag tag) => properties.ContainsKey(tag);

        public object GetProperty(AttributeTag tag) => GetPropertyOrDefault(tag, null);

        public object GetPropertyOrDefault(AttributeTag tag, object defaultValue) => properties.TryGetValue(tag, out var value) ? value : defaultValue;
    }
}

namespace NationalInstruments.SystemApi.Hardware
{
    public sealed class HardwareManager
    {
        private readonly Dictionary<Guid, HardwarePropertyBag> items = new Dictionary<Guid, HardwarePropertyBag>();

        public static HardwareManager LocalInstance { get; } = new HardwareManager();

        public Task RefreshAllTask { get; set; } = Task.CompletedTask;

        public void AddItem(Guid guid, IDictionary<AttributeTag, object> properties) => items.Add(guid, new HardwarePropertyBag(properties));

        public HardwarePropertyBag GetItem(Guid guid) => items[guid];

        public void ForEachItem(Action<Guid, HardwarePropertyBag> action)
        {
            foreach (var item in items)
            {
                action(item.Key, item.Value);
            }
        }
    }
}
