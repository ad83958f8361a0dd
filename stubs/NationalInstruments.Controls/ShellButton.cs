// Stands in for the host shell's NationalInstruments.Controls.Shell.ShellButton: a button styled for the shell.
using System.Windows.Controls;

namespace NationalInstruments.Controls.Shell
{
    public class ShellButton : Button
    {
    }
}
