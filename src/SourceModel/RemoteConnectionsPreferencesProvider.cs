/*
 * Exports the remote connections page to the user preferences system with weight 0.5 and a fixed
 * export identifier; its title comes from the localized strings.
 */
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.Shell;
using System.ComponentModel.Composition;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    [PartMetadata("ExportIdentifier", "{BF2C02EB-0E19-4AD3-A912-F49D06F49705}")]
    [ExportUserPreferences(Weight = 0.5)]
    public sealed class RemoteConnectionsPreferencesProvider : UserPreferencesProvider
    {
        public override string PreferencesPageName
        {
            get
            {
                return Resources.Strings.RemoteConnections;
            }
        }

        public override UserPreferencesPage CreatePage()
        {
            // Each call creates a fresh page and view model bound to the host.
            return new RemoteConnectionsPreferencesPage(new RemoteConnectionsPreferencesViewModel(Host));
        }
    }
}
