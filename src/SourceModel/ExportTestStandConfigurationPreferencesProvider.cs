/*
 * Adds the preferences page for exporting a configuration file, tagged with a license identifier
 * and an export identifier. Each CreatePage call builds new preferences, wraps them in a view
 * model and returns a page that shows it.
 */
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.InstrumentFramework.Resources;
using NationalInstruments.Shell;
using System.ComponentModel.Composition;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    [ExportUserPreferences(Weight = 0.3), PartMetadata("LicenseIdentifier", "{5721175B-8D92-4D21-87D3-2BB28F27F65B}"), PartMetadata("ExportIdentifier", ExportIdentifierValue)]
    public sealed class ExportTestStandConfigurationPreferencesProvider : UserPreferencesProvider
    {
        /// <summary>
        /// Same value as the license identifier written into the PartMetadata attribute on this
        /// class.
        /// </summary>
        public const string LicenseIdentifier = "{5721175B-8D92-4D21-87D3-2BB28F27F65B}";
        public const string ExportIdentifierValue = "{24998865-E6C1-4DBA-BB16-0D1F14B50FE7}";

        public override string PreferencesPageName => Strings.ExportTestStandConfigurationFile;

        public override UserPreferencesPage CreatePage()
        {
            var preferences = new InstrumentFramework.TestStandIntegration.ExportTestStandConfigurationPreferences();
            var viewModel = new ExportTestStandConfigurationPreferencesViewModel(preferences);
            return new ExportTestStandConfigurationPreferencesPage(viewModel);
        }
    }
}
