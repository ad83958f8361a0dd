// Stands in for the host framework's NationalInstruments.Core.BaseWindow: the window the shell's dialogs derive from.
using System.Windows;

namespace NationalInstruments.Core
{
    public class BaseWindow : Window
    {
    }
}
