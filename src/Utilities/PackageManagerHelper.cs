using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Document.Resources;

namespace NationalInstruments.InstrumentFramework.Document.Utilities
{
    /// <summary>
    /// Finds and opens the package manager that installs drivers and applications.
    /// </summary>
    public static class PackageManagerHelper
    {
        /// <summary>
        /// Gets or sets the path of the package manager's program; none unless set.
        /// </summary>
        public static string PackageManagerPath { get; set; }

        public static bool IsPackageManagerInstalled() => !string.IsNullOrEmpty(PackageManagerPath) && File.Exists(PackageManagerPath);

        public static string GetLaunchPackageManagerString() => Strings.LaunchPackageManager;

        /// <summary>
        /// A command that opens the package manager on the package named (on its start page for an empty name).
        /// </summary>
        public static ICommand GetLaunchPackageManagerCommand(ICompositionHost host, string packageName) =>
            new RelayCommand(_ =>
            {
                if (IsPackageManagerInstalled())
                {
                    Process.Start(PackageManagerPath, string.IsNullOrEmpty(packageName) ? string.Empty : $"--search \"{packageName}\"");
                }
            });
    }
}
