// Stands in for the host framework's NationalInstruments.Design.SelectionGroupChangedEventArgs: the routed event an
// editor raises from its view when the items selected in it change, so the shell shows them in the configuration pane.
using System.Collections.Generic;
using System.Windows;

namespace NationalInstruments.Design
{
    public sealed class SelectionGroupChangedEventArgs : RoutedEventArgs
    {
        public static readonly RoutedEvent SelectionGroupChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionGroupChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectionGroupChangedEventArgs));

        public SelectionGroupChangedEventArgs(PlatformView source, IEnumerable<IViewModel> changedSelectionGroup)
            : base(SelectionGroupChangedEvent, source.Visual)
        {
            ChangedSelectionGroup = changedSelectionGroup;
        }

        public IEnumerable<IViewModel> ChangedSelectionGroup { get; }
    }
}
