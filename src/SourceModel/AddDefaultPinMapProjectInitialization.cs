/*
 * Adds the default pin map file to a newly created project, but only when the per-project pin map
 * feature toggle is on and a default pin map path is configured. The add runs inside one project
 * transaction, with a usage event logged before the file is added.
 */
using NationalInstruments.Core;



using NationalInstruments.DataManagement;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using FT = NationalInstruments.FeatureToggles.IFConvertersFeatureToggles;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Not exported: AddPinMapProjectInitialization adds the default pin map; only new-project creation
    /// does any work, the other hooks are no-ops.
    /// </summary>
    public sealed class AddDefaultPinMapProjectInitialization : IProjectInitialization
    {
        public ITargetScopeService CreateDefaultTarget(Project project)
        {
            // Returning null means this initializer supplies no default target.
            return null;
        }

        public void InitializeFromCommandLine(Project project, CommandLineArguments arguments)
        {
        }

        // adds the default pin map file to a new project
        public void InitializeNewProject(Project project, ProjectCreateInfo projectCreateInfo)
        {
            // Both checks must pass; otherwise the new project is left without any pin map file.
            if (FT.IsPerProjectPinMapEnabled)
            {
                if (!string.IsNullOrEmpty(PinSiteAwarePreferences.DefaultPinMapFilePath))
                {
                    // The add is grouped in one transaction and is committed only after
                    // AddExistingFile returns.
                    using (IActiveTransaction transaction = project.TransactionManager.BeginTransaction("Adding default pin map file."))
                    {
                        PinMapUsageEvent.LogDefaultPinMapAdded(PinMapUsageEvent.DefaultPinMapAddedReason.NewProject);
                        project.AddExistingFile(null, PinSiteAwarePreferences.DefaultPinMapFilePath);
                        transaction.Commit();
                    }
                }
            }
        }

        public void OnProjectParsed(Project project, IParsableVersionInformation parsedVersionInfo)
        {
        }

        public System.Threading.Tasks.Task OnSourceFileBackgroundLoadCompleteAsync(Project project)
        {
            // Returns an already-completed task, so callers awaiting it continue immediately.
            return AsyncHelpers.CompletedTask;
        }
    }
}
