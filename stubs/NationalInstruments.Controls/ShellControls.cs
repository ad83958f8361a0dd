// Stands in for the host shell's controls (NationalInstruments.Controls.Shell) that the instrument pickers show: the
// search box, the expander and the toggle button, each styled for the shell.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NationalInstruments.Controls.Shell
{
    public class SearchBox : TextBox
    {
    }

    public class ShellExpander : Expander
    {
    }

    public class ShellToggleButton : ToggleButton
    {
    }
}
