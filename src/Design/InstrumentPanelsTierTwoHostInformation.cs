using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// What a tier two view shows and how it is hosted: its items, the host's mode, title and size, and who is told
    /// when the host closes.
    /// </summary>
    public sealed class InstrumentPanelsTierTwoHostInformation
    {
        public delegate void OnHostClosedDelegate();

        public InstrumentPanelsTierTwoHostInformation(IEnumerable<IInstrumentPanelsTierTwoListItem> listItems, InstrumentPanelsTierTwoMode windowMode,
            string title, OnHostClosedDelegate? onHostClosed)
        {
            ListItems = listItems;
            WindowMode = windowMode;
            Title = title;
            OnHostClosed = onHostClosed;
        }

        public IEnumerable<IInstrumentPanelsTierTwoListItem> ListItems { get; }

        public InstrumentPanelsTierTwoMode WindowMode { get; }

        public string Title { get; }

        public OnHostClosedDelegate? OnHostClosed { get; }

        /// <summary>Gets or sets a value indicating whether the list of items shows even with one item.</summary>
        public bool AlwaysShowList { get; set; }

        public double Height { get; set; } = double.NaN;

        public double Width { get; set; } = double.NaN;
    }
}
