/*
 * Shows the card panel for a SelectableItemsControlViewModel and forwards the cards the user
 * selects to it. Any item in CardPanel's selection that is not a SelectableItemViewModel makes the
 * cast fail when the sequence is enumerated.
 */
using NationalInstruments.InstrumentFramework.Document.Design;
using System.Linq;
using System.Windows.Controls;

namespace NationalInstruments.InstrumentFramework.Document.Design.Minimal
{
    public partial class SelectableItemsControlView
    {
        readonly SelectableItemsControlViewModel viewModel;
        public SelectableItemsControlView(SelectableItemsControlViewModel viewModel)
        {
            this.viewModel = viewModel;
            InitializeComponent();
            DataContext = this.viewModel;
        }

        void SelectedCardsChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItems = CardPanel.SelectedItems.Cast<SelectableItemViewModel>();
            viewModel.RaiseSelectionChanged(selectedItems);
        }
    }
}
