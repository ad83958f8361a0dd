// Stands in for the host's instrument plug-in framework (NationalInstruments.InstrumentFramework.Plugins): how a
// panel is presented. Default (zero) means it is not yet known, and in a layout "as the parent presents it"; the
// other values are flags, so a panel's supported presentations combine them. The plug-in's code uses the large and
// small panel under two names each (a layout section made as LargePanel is found again as Large, one made as
// SmallPanelWide as Small), so those names share a value.
using System;

namespace NationalInstruments.InstrumentFramework.Plugins
{
    [Flags]
    public enum PanelPresentation
    {
        Default = 0,
        Large = 1,
        LargePanel = Large,
        Small = 2,
        SmallPanelWide = Small,
        Floating = 4,
        FullWidth = 8,
        Tab = 16,
        Panel = 32,
        Dockable = 64,
        Windowed = 128,
        None = 256,
        Unknown = 512
    }
}
