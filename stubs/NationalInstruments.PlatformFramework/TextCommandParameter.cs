// Stands in for the host shell's NationalInstruments.Shell.TextCommandParameter: the parameter of a command shown by a
// text box, carrying the text typed (or shown) and whether it shows in italics; and the parameter of a command shown by a
// combo box, carrying the choices it offers (the command's can-execute handler sets them).
using System.Collections.Generic;
using NationalInstruments.Core;

namespace NationalInstruments.Shell
{
    public sealed class TextCommandParameter : BaseCommandParameter
    {
        public string Text { get; set; }

        public bool Italicize { get; set; }
    }

    public sealed class ChoiceCommandParameter : BaseCommandParameter
    {
        public IEnumerable<ChoiceCommandParameterChoice> Choices { get; set; }
    }
}
