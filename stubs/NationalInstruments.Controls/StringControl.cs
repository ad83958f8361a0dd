// Stands in for the host framework's NationalInstruments.Controls.StringControl: a text entry control.
using System.Windows.Controls;

namespace NationalInstruments.Controls
{
    public class StringControl : TextBox
    {
    }
}
