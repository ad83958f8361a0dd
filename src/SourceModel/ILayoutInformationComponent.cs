using NationalInstruments.InstrumentFramework.Plugins;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// A node of a unified task's layout tree: the document, a section, a column, a container or a panel.
    /// </summary>
    public interface ILayoutInformationComponent : ILayoutInformationExchange
    {
        /// <summary>
        /// Gets the index at which the component is shown among its siblings.
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Gets how the component is presented.
        /// </summary>
        PanelPresentation PanelPresentation { get; }

        /// <summary>
        /// Gets or sets the observer told of containers and panels added to or removed from the component.
        /// </summary>
        ILayoutInformationChangeObserver Observer { get; set; }

        /// <summary>
        /// Whether <paramref name="modifiedComponent"/> stands for the same component as this one.
        /// </summary>
        bool IsEquivalent(ILayoutInformationComponent modifiedComponent);
    }
}
