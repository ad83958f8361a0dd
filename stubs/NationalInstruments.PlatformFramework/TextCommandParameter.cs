// Stands in for the host shell's NationalInstruments.Shell.TextCommandParameter: the parameter of a command shown by a
// text box, carrying the text typed and whether it shows in italics.
namespace NationalInstruments.Shell
{
    public sealed class TextCommandParameter : BaseCommandParameter
    {
        public string Text { get; set; }

        public bool Italicize { get; set; }
    }
}
