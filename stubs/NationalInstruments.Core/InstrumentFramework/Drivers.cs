// Stands in for the host's instrument framework (NationalInstruments.InstrumentFramework): what a driver
// plug-in exports (a driver factory, with the instrument and driver it serves as metadata), the task an
// instrument runs as the framework reads it, the devices a task starts with, and (Plugins) the content a hosted
// document starts with.
using System.Collections.Generic;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>A driver plug-in's factory.</summary>
    public partial interface IDriverFactory
    {
        /// <summary>The validator of the names of the driver's tasks; null when any name will do.</summary>
        INameValidator CreateNameValidator();

        /// <summary>What deploys the driver's tasks (see DriverDeployment.cs); null when the driver deploys none.</summary>
        IDriverDeployment CreateDriverDeployment();
    }

    /// <summary>The metadata of an exported <see cref="IDriverFactory"/>.</summary>
    public interface IDriverFactoryInformation
    {
        string InstrumentName { get; }

        string DriverName { get; }
    }

    public sealed class DeviceIdentifier
    {
        public DeviceIdentifier(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }

    /// <summary>An instrument task as the instrument framework reads it.</summary>
    public interface ITask
    {
        string InstrumentName { get; }

        string DriverName { get; }

        string Configuration { get; }

        string DeviceList { get; }

        bool IsStopped { get; }

        bool FirstOpen { get; }

        IEnumerable<DeviceIdentifier> StartupDevices { get; }
    }
}

namespace NationalInstruments.InstrumentFramework.Plugins
{
    /// <summary>A document hosted by the instrument framework.</summary>
    public interface IHostedContentInformation
    {
        /// <summary>What the document shows when it starts.</summary>
        IEnumerable<string> StartupContent { get; }
    }
}
