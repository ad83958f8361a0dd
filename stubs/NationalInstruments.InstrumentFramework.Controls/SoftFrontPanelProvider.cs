// Stands in for the host framework's soft front panels (NationalInstruments.SoftFrontPanel): each names the model
// definition type (SFP type) it shows; the provider lists those it was given.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel
{
    public interface ISoftFrontPanel
    {
        string Name { get; }

        string ModelDefinitionType { get; }
    }
}

namespace NationalInstruments.SoftFrontPanel.Design
{
    public interface ISoftFrontPanelProvider
    {
        IEnumerable<Lazy<ISoftFrontPanel>> SoftFrontPanels { get; }
    }

    public sealed class SoftFrontPanelProvider : ISoftFrontPanelProvider
    {
        public SoftFrontPanelProvider(IEnumerable<ISoftFrontPanel> softFrontPanels)
        {
            SoftFrontPanels = softFrontPanels.Select(panel => new Lazy<ISoftFrontPanel>(() => panel)).ToList();
        }

        public IEnumerable<Lazy<ISoftFrontPanel>> SoftFrontPanels { get; }
    }
}
