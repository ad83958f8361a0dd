using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

using NationalInstruments.Composition;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.Core;
using static System.FormattableString;
using static NationalInstruments.InstrumentFramework.Document.SourceModel.PinMapUsageEvent;


namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Adds the default or command-line pin map to projects.
    /// </summary>
    [ExportProjectInitialization(0.5f)]
    [Export(typeof(AddPinMapProjectInitialization))]
    public sealed class AddPinMapProjectInitialization : IProjectInitialization
    {
        #region Properties

        /// <summary>
        /// Indicates if the pin map path that is passed via command-line should be used to set the project active pin map.
        /// </summary>
        public bool UseCommandLinePinMap { get; set; }

        #endregion

        #region Methods

        /// <inheritdoc/>
        public ITargetScopeService CreateDefaultTarget(Project project)
        {
            // This initialization provides no default target.
            return null;
        }

        /// <inheritdoc/>
        public void InitializeFromCommandLine(Project project, CommandLineArguments arguments)
        {
            // The path is taken as given on the command line; nothing here checks that the file
            // exists.
            if (arguments.TryGetArgument("pinMap", out var pinMapPath))
            {
                // Add PinMap and make it active if it is not already in use.
                AsyncHelpers.IgnoreAwait(
                    ShellUtilities.MakePinMapActiveAddingToProjectIfNeededAsync(project, pinMapPath, PinMapUsageEvent.DefaultPinMapAddedReason.CommandLine),
                    nameof(InitializeFromCommandLine));
            }
        }

        /// <inheritdoc/>
        public void InitializeNewProject(Project project, ProjectCreateInfo projectCreateInfo)
        {
            // When a command-line pin map is expected, the default pin map is skipped so it does
            // not compete with the command-line one for the active slot; without per-project pin
            // maps there is no default to add.
            if (UseCommandLinePinMap || !NationalInstruments.FeatureToggles.IFConvertersFeatureToggles.IsPerProjectPinMapEnabled)
            {
                return;
            }
            // Add PinMap to the project for a new project, making it active as well.
            if (!string.IsNullOrEmpty(PinSiteAwarePreferences.DefaultPinMapFilePath))
            {
                // A null or empty preference means no default pin map, and the new project gets
                // none.
                AddPinMapToProject(project, PinSiteAwarePreferences.DefaultPinMapFilePath, "Adding default pin map file.");
                LogDefaultPinMapAdded(PinMapUsageEvent.DefaultPinMapAddedReason.NewProject);
            }
        }

        /// <inheritdoc/>
        public void OnProjectParsed(Project project, NationalInstruments.DynamicProperties.IParsableVersionInformation parsedVersionInfo)
        {
        }

        /// <inheritdoc/>
        public async System.Threading.Tasks.Task OnSourceFileBackgroundLoadCompleteAsync(Project project)
        {
            // Nothing to do after background load; this only satisfies the async interface.
            await System.Threading.Tasks.Task.CompletedTask;
        }

        private void AddPinMapToProject(Project project, string pinMapFilePath, string transactionDescription)
        {
            // The file is added inside an internal transaction so the addition is committed as one
            // unit; without Commit the addition does not persist.
            using (var transaction = project.TransactionManager.BeginTransaction(transactionDescription, TransactionPurpose.Internal))
            {
                // A null parent is passed to AddExistingFile.
                project.AddExistingFile(null, pinMapFilePath);
                transaction.Commit();
            }
        }

        #endregion
    }
}
