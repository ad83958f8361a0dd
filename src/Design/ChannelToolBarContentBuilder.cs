/*
 * Plugs the channel toolbar into shell toolbar building, so the left and right command groups
 * become a ChannelToolBarContent.
 */
using System.Collections.Generic;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    public sealed class ChannelToolBarContentBuilder : ShellToolBarContentBuilder
    {
        protected override ShellToolBarContent CreateShellToolBarContent(IEnumerable<VisualLayoutCommandContent> leftAndRightGroups)
        {
            return new ChannelToolBarContent(leftAndRightGroups);
        }
    }
}
