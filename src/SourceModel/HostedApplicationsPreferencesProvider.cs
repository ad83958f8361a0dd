using NationalInstruments.Shell;
using System.ComponentModel.Composition;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.InstrumentFramework.Document.Resources;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// User Preferences Provider for Plugins.
    /// </summary>
    [PartMetadata("LicenseIdentifier", LicenseIdentifier)]
    [PartMetadata("ExportIdentifier", ExportIdentifierValue)]
    [ExportUserPreferences(Weight = 0.4)]
    public sealed class HostedApplicationsPreferencesProvider : UserPreferencesProvider
    {
        /// <summary>
        /// Gets the free license identifier.
        /// </summary>
        public const string LicenseIdentifier = "{1B1C88D5-AAE5-42DA-8329-4BA3187BD456}";

        /// <summary>
        /// The string for the exported Value attribute.
        /// </summary>
        public const string ExportIdentifierValue = "{AB90D624-ECF0-4102-9513-BA0C32093FA5}";

        /// <summary>
        /// Gets the name of the User Preferences Page.
        /// </summary>
        /// <value>
        /// The name of the User Preferences Page.
        /// </value>
        public override string PreferencesPageName
        {
            get
            {
                // The page name comes from the localized resource table rather than a literal, so
                // it follows the UI culture.
                return Strings.Plugins;
            }
        }

        /// <summary>
        /// Creates an instance of a <see cref="UserPreferencesPage"/>.
        /// </summary>
        /// <returns>
        /// An instance of a UserPreferencesPage.
        /// </returns>
        public override UserPreferencesPage CreatePage()
        {
            // Each call builds a fresh page over a new PluginsPreferences, so no view model or
            // preferences state is shared between pages.
            return new HostedApplicationsPreferencesPage(
                new HostedApplicationsPreferencesViewModel(new PluginsPreferences()));
        }
    }
}
