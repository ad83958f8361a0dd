using System.Windows.Controls;
using NationalInstruments.Core;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// The user preferences page for the Export Test Stand Configuration preferences.
    /// </summary>
    public sealed class ExportTestStandConfigurationPreferencesPage : UserPreferencesPage
    {
        private readonly ExportTestStandConfigurationPreferencesControl _control;
        private readonly ExportTestStandConfigurationPreferencesViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportTestStandConfigurationPreferencesPage"/>
        /// </summary>
        public ExportTestStandConfigurationPreferencesPage(ExportTestStandConfigurationPreferencesViewModel viewModel)
        {
            _viewModel = viewModel;
            _control = new ExportTestStandConfigurationPreferencesControl(_viewModel);
        }

        /// <summary>
        /// Gets the content <see cref="PlatformVisual"/>.
        /// </summary>
        public override PlatformVisual Visual => _control;

        /// <summary>
        /// Gets a value indicating whether the OK button should be enabled.
        /// </summary>
        public override bool OkButtonIsEnabled => !Validation.GetHasError(_control.DefaultConfigurationNameStringControl);

        /// <summary>
        /// Commits changes.
        /// </summary>
        public override UserPreferencesChangeResults CommitChanges()
        {
            _viewModel.CommitChanges();
            return UserPreferencesChangeResults.None;
        }

        /// <summary>
        /// Cancel changes.
        /// </summary>
        public override void CancelChanges()
        {
        }

        /// <summary>
        /// When user presses the Reset All button, this is called.
        /// </summary>
        public override UserPreferencesChangeResults NotifyResetDefaultValues()
        {
            _viewModel.ResetDefaults();
            return UserPreferencesChangeResults.None;
        }
    }
}
