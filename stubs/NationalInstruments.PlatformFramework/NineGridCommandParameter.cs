// Stands in for the host shell's NationalInstruments.Shell.NineGridCommandParameter: the parameter of a command shown
// as an image, carrying what is drawn.
using NationalInstruments.Core;

namespace NationalInstruments.Shell
{
    public sealed class NineGridCommandParameter : BaseCommandParameter
    {
        public RenderDataCollection Data { get; set; }
    }
}
