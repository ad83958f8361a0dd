using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// A part of a unified task's layout that the <see cref="LayoutInformationLexicon"/> writes to and reads from JSON.
    /// </summary>
    public interface ILayoutInformationExchange
    {
        /// <summary>
        /// Writes this part's values into <paramref name="container"/> when <paramref name="export"/> is true, otherwise reads them from it.
        /// </summary>
        void ExchangeLayout(LayoutInformationLexicon lexicon, JContainer container, bool export);

        /// <summary>
        /// Sets the part read from JSON as this part's parent.
        /// </summary>
        void ExchangeParentLayoutInformation(ILayoutInformationExchange parentComponent);

        /// <summary>
        /// The children written with this part.
        /// </summary>
        IReadOnlyList<ILayoutInformationExchange> GetChildrenLayoutInformationForExchange();
    }
}
