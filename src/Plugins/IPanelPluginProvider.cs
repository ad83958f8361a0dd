using System.Collections.Generic;
using System.Threading.Tasks;

namespace NationalInstruments.InstrumentFramework.Document.Plugins
{
    /// <summary>
    /// A plug-in that provides panels of one model definition type; exported for the instrument picker, which imports
    /// every provider and lists the panels each one reports.
    /// </summary>
    public interface IPanelPluginProvider
    {
        /// <summary>Gets the model definition type of the panels the provider makes.</summary>
        string ModelDefinitionType { get; }

        /// <summary>Gets the provider's kind of plug-in, the panel type of its panels that name none.</summary>
        string PluginType { get; }

        /// <summary>Reports the panels the provider offers now.</summary>
        Task<IEnumerable<PanelPluginDescription>> QueryPluginInformationAsync();
    }
}
