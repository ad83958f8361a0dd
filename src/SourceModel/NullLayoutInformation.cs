using System.Collections.Generic;
using NationalInstruments.InstrumentFramework.Plugins;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// NullLayoutInformation is used when a component has no layout information.
    /// </summary>
    public sealed class NullLayoutInformation : ILayoutInformationComponent, ILayoutInformationExchange
    {
        /// <summary>
        /// Gets or sets the name of the component.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the panel presentation.
        /// </summary>
        /// <value>
        /// The panel presentation.
        /// </value>
        public PanelPresentation PanelPresentation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the observer.
        /// </summary>
        /// <value>
        /// The observer.
        /// </value>
        public ILayoutInformationChangeObserver Observer
        {
            get;
            set;
        }

        /// <summary>
        /// Determines whether modified component is equivalent.
        /// </summary>
        /// <param name="modifiedComponent">The modified component.</param>
        /// <returns>
        ///   <c>true</c> if both are equivalent; otherwise, <c>false</c>.
        /// </returns>
        public bool IsEquivalent(ILayoutInformationComponent modifiedComponent)
        {
            // Never equivalent to anything, including another null layout, so change detection
            // always treats it as different.
            return false;
        }

        /// <summary>
        /// Exchanges layout information from the <see cref="UnifiedTask"/> and this <see cref="JContainer"/>.
        /// </summary>
        /// <param name="lexicon">The lexicon.</param>
        /// <param name="container">The container.</param>
        /// <param name="export">Indicates whether to only import or export layout information.</param>
        public void ExchangeLayout(LayoutInformationLexicon lexicon, JContainer container, bool export)
        {
        }

        /// <summary>
        /// Exchanges the parent layout information.
        /// </summary>
        /// <param name="parentComponent">The parent component.</param>
        public void ExchangeParentLayoutInformation(ILayoutInformationExchange parentComponent)
        {
        }

        /// <summary>
        /// Get the children layout information for exchange.
        /// </summary>
        /// <returns>The children of this component that contains layout information.</returns>
        public IReadOnlyList<ILayoutInformationExchange> GetChildrenLayoutInformationForExchange()
        {
            // A new empty list is returned on each call, so the exchange code writes and reads no
            // children for it.
            return new List<ILayoutInformationExchange>();
        }
    }
}
