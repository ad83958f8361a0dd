using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Document.Plugins
{
    /// <summary>
    /// The document of a panel plug-in hosted in a unified task: it runs, filters its panels by site and stops its outputs.
    /// </summary>
    public interface IPanelPluginDocument
    {
        bool IsRunning { get; }

        void OnSiteFilterChanged(IEnumerable<int> sites);

        void StopAllOutputs();
    }
}
