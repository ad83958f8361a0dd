using System.Collections.Generic;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// The content of the channel views' toolbar: its left and right groups of commands.
    /// </summary>
    public sealed class ChannelToolBarContent : ShellToolBarContent
    {
        public ChannelToolBarContent(IEnumerable<VisualLayoutCommandContent> leftAndRightGroups)
            : base(leftAndRightGroups)
        {
        }
    }
}
