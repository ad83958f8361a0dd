// Stands in for the host's instrument framework: how a driver deploys its tasks, that is the native library a
// compiled task calls, its four entry points, and the driver's own forms of a task's name and configuration; and
// (DriverPlugin) a plain driver plug-in that a host composes.
using System;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework
{
    public interface IDriverDeployment
    {
        string DriverLibraryPath { get; }

        string DriverRegisterEntryPoint { get; }

        string DriverDeployEntryPoint { get; }

        string DriverUndeployEntryPoint { get; }

        string DriverUnregisterEntryPoint { get; }

        /// <summary>The task's name as the driver takes it; throws NotImplementedException when the driver keeps it as is.</summary>
        string FormatDriverTaskName(string taskName);

        /// <summary>The configuration as the driver takes it; throws NotImplementedException when the driver keeps it as is.</summary>
        string FormatDriverConfigurationString(string configuration, string formattedTaskName);
    }

    /// <summary>
    /// A driver plug-in whose library is the one given, with an entry point named for each step, that keeps task
    /// names and configurations as they are.
    /// </summary>
    public sealed class DriverPlugin : IDriverFactory, IDriverDeployment
    {
        public DriverPlugin(string libraryPath)
        {
            DriverLibraryPath = libraryPath;
        }

        public string DriverLibraryPath { get; }

        public string DriverRegisterEntryPoint => "RegisterTask";

        public string DriverDeployEntryPoint => "DeployTask";

        public string DriverUndeployEntryPoint => "UndeployTask";

        public string DriverUnregisterEntryPoint => "UnregisterTask";

        public INameValidator CreateNameValidator() => null;

        public IDriverDeployment CreateDriverDeployment() => this;

        /// <summary>The plain plug-in creates no instrument.</summary>
        public IInstrument CreateInstrument(InstrumentManagerCreateParameters parameters) => null;

        public string FormatDriverTaskName(string taskName) => throw new NotImplementedException();

        public string FormatDriverConfigurationString(string configuration, string formattedTaskName) => throw new NotImplementedException();
    }
}
