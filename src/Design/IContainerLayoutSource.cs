using System.Windows;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.Plugins;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Gives a <see cref="LayoutBuilder"/> the visuals it places in the layout's grid: one for each container, and a
    /// default one for a section or column that has no container.
    /// </summary>
    public interface IContainerLayoutSource
    {
        /// <summary>Gets a value indicating whether the small-panel sections are shown.</summary>
        bool SmallPanelsVisible { get; }

        FrameworkElement GetContainerLayoutVisual(ContainerLayoutInformation containerLayoutInformation);

        FrameworkElement GetDefaultContainerLayoutVisual(PanelPresentation panelPresentation);
    }
}
