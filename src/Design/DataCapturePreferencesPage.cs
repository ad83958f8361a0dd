/*
 * Presents the data capture control as a preferences page. OK stays enabled only while the file
 * prefix field has no validation error. Commit and reset forward to the view model, and neither
 * one needs a restart.
 */
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Core;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    public class DataCapturePreferencesPage : UserPreferencesPage
    {
        private readonly DataCapturePreferencesControl _control;

        public DataCapturePreferencesPage(DataCapturePreferencesViewModel viewModel)
        {
            _control = new DataCapturePreferencesControl(viewModel);
        }

        public override PlatformVisual Visual => _control;

        public override bool OkButtonIsEnabled => !Validation.GetHasError(_control.FilePrefixStringControl);

        public override UserPreferencesChangeResults CommitChanges()
        {
            // The view model comes back from the control's data context, so replacing that context
            // changes which view model is committed.
            var viewModel = (DataCapturePreferencesViewModel)_control.DataContext;
            viewModel.CommitChanges();

            return UserPreferencesChangeResults.NoRestart;
        }

        public override UserPreferencesChangeResults NotifyResetDefaultValues()
        {
            var viewModel = (DataCapturePreferencesViewModel)_control.DataContext;
            viewModel.ResetToDefaults();
            return UserPreferencesChangeResults.NoRestart;
        }
    }
}
