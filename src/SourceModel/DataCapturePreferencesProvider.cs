/*
 * Adds the Capture Data page to the user preferences. Each CreatePage call builds a new
 * DataCapturePreferences from the host, so the page starts from the currently saved values. That
 * object is wrapped in a view model and then a page.
 */
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.Shell;
using System.ComponentModel.Composition;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    [ExportUserPreferences(Weight = 0.1), PartMetadata("ExportIdentifier", "{BF2C02EB-0E19-4AD3-A912-F49D06F49705}")]
    public sealed class DataCapturePreferencesProvider : UserPreferencesProvider
    {
        public override string PreferencesPageName => Strings.CaptureData;

        public override UserPreferencesPage CreatePage()
        {
            var preferences = new DataCapturePreferences(Host);
            var viewModel = new DataCapturePreferencesViewModel(preferences);
            return new DataCapturePreferencesPage(viewModel);
        }
    }
}
