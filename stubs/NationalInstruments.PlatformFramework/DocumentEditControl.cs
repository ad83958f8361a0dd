// Stands in for the host shell's document edit control (NationalInstruments.Shell.DocumentEditControl): the editor of a
// document.
using System.Windows.Controls;

namespace NationalInstruments.Shell
{
    public class DocumentEditControl : UserControl
    {
        public Document Document { get; set; }
    }
}
