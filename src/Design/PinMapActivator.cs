/*
 * Lets the user browse for a pin map file and makes it the active pin map of the active project.
 * If the browse returns no path, the method returns with no changes. MEF composition fills Host
 * through the Import attribute.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework.Document.Plugins;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Provides pin map activation functionality.
    /// </summary>
    [Export(typeof(IPinMapActivator))]
    internal sealed class PinMapActivator : IPinMapActivator
    {
        /// <summary>
        /// Gets or sets the active composition host.
        /// </summary>
        [Import]
        public ICompositionHost? Host { get; set; }

        #region IPinMapActivator

        /// <inheritdoc/>
        public async System.Threading.Tasks.Task BrowseForPinMapAndActivateAsync()
        {
            var pinMapFilePath = PinMapUtilities.BrowseForPinMapFile();
            if (pinMapFilePath == null)
                return;

            // Host must already be set by composition before this call.
            var activeProject = Host!.GetSharedExportedValue<IDocumentManager>().ActiveProject;

            // The preferences-dialog reason tells the shell why the default pin map was added. The
            // helper adds the file to the project if needed.
            await ShellUtilities.MakePinMapActiveAddingToProjectIfNeededAsync(
                activeProject,
                pinMapFilePath,
                PinMapUsageEvent.DefaultPinMapAddedReason.PreferencesDialog);
        }

        #endregion
    }
}
