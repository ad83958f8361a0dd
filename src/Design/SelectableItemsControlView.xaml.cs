using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.DataManagement.Design;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
	/// <summary>
	/// Interaction logic for SelectableItemsControlView.xaml
	/// </summary>
	public partial class SelectableItemsControlView
	{
		private readonly SelectableItemsControlViewModel viewModel;

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectableItemsControlView"/> class.
		/// </summary>
		/// <param name="viewModel"></param>
		public SelectableItemsControlView(SelectableItemsControlViewModel viewModel)
		{
			this.viewModel = viewModel;
			// The view model is stored before InitializeComponent, so it is already set if the
			// card panel raises a selection change while loading.
			InitializeComponent();
			DataContext = this.viewModel;

			if(this.viewModel.IsGraphEnabled)
			{
				// Adding top-level context menu
				CardPanel.AddCreateContextMenuHandler(CardPanelViewModel.HandleCreateContextMenu);
			}
		}

		private void SelectedCardsChanged(object sender, SelectedCardsChangedEventArgs selectedCardsChangedEventArgs)
		{
			// The cast throws if the card panel holds a card that is not a
			// SelectableItemViewModel.
			var selectedItems = selectedCardsChangedEventArgs.SelectedItems.Cast<SelectableItemViewModel>();
			this.viewModel.RaiseSelectionChanged(selectedItems);
		}
	}
}
