// Stands in for the host's contextual help (NationalInstruments.ContextualHelp): the info tip of an element, its label
// as the tool tip and the help identifier as the element's automation help text.
using System.Windows;
using System.Windows.Automation;

namespace NationalInstruments.ContextualHelp
{
    public static class InfoTipHelper
    {
        public static void SetupInfoTip(FrameworkElement element, string label, string helpId)
        {
            element.ToolTip = label;
            AutomationProperties.SetHelpText(element, helpId);
        }
    }
}
