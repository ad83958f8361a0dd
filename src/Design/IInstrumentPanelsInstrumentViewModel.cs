using System.Collections.Generic;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// An instrument view model shown as panels, whose settings open in tier two views.
    /// </summary>
    public interface IInstrumentPanelsInstrumentViewModel : IInstrumentViewModel
    {
        ICompositionHost Host { get; }

        double MinimumHeight { get; }

        MenuProvider MenuProvider { get; }

        ContextMenuProvider ContextMenuProvider { get; }

        void OnSiteFilterChanged(int chosenSite);

        void OnPinSiteAwarePreferencesChanged();

        void OnActiveDocumentChanged(object sender, ActiveDocumentChangedEventArgs e);

        /// <summary>Gets a value indicating whether the instrument's controls take input.</summary>
        bool InstrumentControlsEnabled { get; }

        /// <summary>The tier two views of the instrument, by the identifier of their manager.</summary>
        IDictionary<string, InstrumentPanelsTierTwoHostInformation> CollectTierTwoInformation();
    }
}
