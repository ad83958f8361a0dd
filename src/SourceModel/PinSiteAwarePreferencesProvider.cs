/*
 * Registers the pin and site aware preferences page with the user preferences system at weight
 * 0.2, tagged with a license identifier in its part metadata.
 */
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.Shell;
using System.ComponentModel.Composition;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    [PartMetadata("LicenseIdentifier", PinSiteAwarePreferencesProvider.LicenseIdentifier)]
    [ExportUserPreferences(Weight = 0.2)]
    public sealed class PinSiteAwarePreferencesProvider : UserPreferencesProvider
    {
        public const string LicenseIdentifier = "{122FDEB4-55AB-4C2D-93C4-237758491FD5}";

        public override string PreferencesPageName
        {
            get
            {
                return Resources.Strings.PinSiteAware;
            }
        }

        public override UserPreferencesPage CreatePage()
        {
            // Each call builds a new page, view model and preferences object, passing the host to
            // the view model.
            return new PinSiteAwarePreferencesPage(new PinSiteAwarePreferencesViewModel(new PinSiteAwarePreferences(), Host));
        }
    }
}
