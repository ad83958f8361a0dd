using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// An instrument view model whose settings open in tier two views.
    /// </summary>
    public interface IInstrumentPanelsInstrumentViewModel : IInstrumentViewModel
    {
        /// <summary>Gets a value indicating whether the instrument's controls take input.</summary>
        bool InstrumentControlsEnabled { get; }

        /// <summary>The tier two views of the instrument, by the identifier of their manager.</summary>
        IDictionary<string, InstrumentPanelsTierTwoHostInformation> CollectTierTwoInformation();
    }
}
