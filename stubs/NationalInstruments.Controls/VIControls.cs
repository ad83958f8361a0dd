// Stands in for the host's VI editor controls (NationalInstruments.VI.Design): the diagram and panel controls
// and the clipboard formats of what is pasted onto them.
using System.Windows.Controls;

namespace NationalInstruments.VI.Design
{
    public class VIDiagramControl : Control
    {
        public const string ClipboardDataFormat = "NationalInstruments.VI.Diagram";
    }

    public class VIPanelControl : Control
    {
        public const string ClipboardDataFormat = "NationalInstruments.VI.Panel";
    }
}
