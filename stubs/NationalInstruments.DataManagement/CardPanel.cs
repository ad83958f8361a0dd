// Stands in for the host framework's data viewer cards (NationalInstruments.DataManagement.Design): the card panel,
// a list of the cards of its data context's Cards that tells which cards are selected, and its context menu.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace NationalInstruments.DataManagement.Design
{
    public sealed class SelectedCardsChangedEventArgs : EventArgs
    {
        public SelectedCardsChangedEventArgs(IEnumerable selectedItems)
        {
            SelectedItems = selectedItems;
        }

        public IEnumerable SelectedItems { get; }
    }

    /// <summary>Lists the cards of its data context's Cards, several selectable at once.</summary>
    public class CardPanelView : ListBox
    {
        public CardPanelView()
        {
            SelectionMode = SelectionMode.Extended;
            SetBinding(ItemsSourceProperty, new Binding("Cards"));
            SelectionChanged += (sender, e) => SelectedCardsChanged?.Invoke(this, new SelectedCardsChangedEventArgs(SelectedItems.Cast<object>().ToList()));
        }

        public event EventHandler<SelectedCardsChangedEventArgs> SelectedCardsChanged;

        public void AddCreateContextMenuHandler(ContextMenuEventHandler handler) => ContextMenuOpening += handler;
    }

    public static class CardPanelViewModel
    {
        /// <summary>Gives the card panel a context menu that selects all its cards.</summary>
        public static void HandleCreateContextMenu(object sender, ContextMenuEventArgs e)
        {
            var panel = (CardPanelView)sender;
            var selectAll = new MenuItem { Header = "Select All" };
            selectAll.Click += (s, a) => panel.SelectAll();
            panel.ContextMenu = new ContextMenu { Items = { selectAll } };
        }
    }
}
