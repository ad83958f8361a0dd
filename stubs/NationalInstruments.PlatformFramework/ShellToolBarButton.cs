// Stands in for the host shell's NationalInstruments.Shell.ShellToolBarButton: a button styled for a tool bar.
using System.Windows.Controls;

namespace NationalInstruments.Shell
{
    public class ShellToolBarButton : Button
    {
    }
}
