using NationalInstruments.Core;
using NationalInstruments.Shell;
using System.ComponentModel.Composition;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Defines the PreferencesPage that contains the HostedApplicationsPreferences UI.
    /// </summary>
    [PartMetadata("ExportIdentifier", ExportIdentifierValue)]
    public sealed class HostedApplicationsPreferencesPage : UserPreferencesPage
    {
        /// <summary>
        /// The export identifier defined for this export.
        /// </summary>
        public const string ExportIdentifierValue = "{9A79942E-7380-43A9-965C-DD8E343C60B4}";

        /// <summary>
        /// The view model defining the preferences control.
        /// </summary>
        private readonly HostedApplicationsPreferencesViewModel _viewModel;

        /// <summary>
        /// Creates a new instance of the <see cref="HostedApplicationsPreferencesPage"/> class.
        /// </summary>
        /// <param name="viewModel">View model defining the preferences control.</param>
        public HostedApplicationsPreferencesPage(HostedApplicationsPreferencesViewModel viewModel)
        {
            _viewModel = viewModel;
            // The control is built once here, and Visual returns this same instance for the page's
            // lifetime.
            Visual = new HostedApplicationsPreferencesControl(_viewModel);
        }

        /// <summary>
        /// See <see cref="UserPreferencesPage.NotifyResetDefaultValues"/>.
        /// </summary>
        public override UserPreferencesChangeResults NotifyResetDefaultValues()
        {
            // A true result from the view model is reported as ApplyComplete and false as
            // NoChanges, so the host only applies updates when something was reset.
            return _viewModel.ResetToDefaults() ? UserPreferencesChangeResults.ApplyComplete : UserPreferencesChangeResults.NoChanges;
        }

        /// <summary>
        /// See <see cref="UserPreferencesPage.CommitChanges"/>.
        /// </summary>
        public override UserPreferencesChangeResults CommitChanges()
        {
            // Same mapping as reset: only a true result from the view model is reported back as an
            // applied change.
            return _viewModel.CommitChanges() ? UserPreferencesChangeResults.ApplyComplete : UserPreferencesChangeResults.NoChanges;
        }

        /// <summary>
        /// See <see cref="UserPreferencesPage.CancelChanges"/>.
        /// </summary>
        public override void CancelChanges()
        {
        }

        /// <summary>
        /// Gets the visual portion of the <see cref="UserPreferencesPage"/> to display.
        /// </summary>
        public override PlatformVisual Visual { get; }
    }
}
