using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.DataManagement;
using NationalInstruments.DataManagement.Design;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
	/// <summary>
	/// Manages ui display <see cref="NationalInstruments.InstrumentFramework.Document.Design.SelectableItemViewModel"/>s
	/// </summary>
	public sealed class SelectableItemsControlViewModel : ViewModelBase, IFinalizeViewModelObserver, IInstrumentStateObserver, IChannelViewModelObserver
	{
		/// <summary>
		/// Keyed by the instrument's item so that a Remove notification can find the card that was
		/// built for it; a duplicate item makes Add throw.
		/// </summary>
		private readonly IDictionary<ISelectableItemViewModel, SelectableItemViewModel> mapInstrumentItemToCard =
			new Dictionary<ISelectableItemViewModel, SelectableItemViewModel>();

		private ObservableCollection<ICardViewModel> cards;
		private IViewModelAttributeActionList cardActionList;

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectableItemsControlViewModel" /> class.
		/// </summary>
		/// <param name="instrumentViewModel">backing instrumentViewModel</param>
		public SelectableItemsControlViewModel(IInstrumentViewModel instrumentViewModel)
		{
			this.InstrumentViewModel = instrumentViewModel;

			// All three observers are registered here and are never removed in this class;
			// FinalizeViewModel only detaches the collection handler.
			this.InstrumentViewModel.AddFinalizeObserver(this);
			this.InstrumentViewModel.AddStateObserver(this);
			this.InstrumentViewModel.AddChannelViewModelObserver(this);
		}

		/// <summary>
		/// Gets the cards to be used for displaying in ui
		/// </summary>
		public ObservableCollection<ICardViewModel> Cards
		{
			get
			{
				// Cards are built on first access, which is also when the collection-changed
				// handler gets attached.
				if (this.cards is null)
				{
					InitializeCardsCollection();
				}

				return this.cards;
			}
		}

		/// <summary>
		/// Gets whether graph should be enabled
		/// </summary>
		public bool IsGraphEnabled => this.InstrumentViewModel.SupportedViewTypes.HasFlag(ViewType.Graph);

		/// <summary>
		/// Gets the backing instrument view model
		/// </summary>
		private IInstrumentViewModel InstrumentViewModel { get; }

		/// <summary>
		/// Frees the management of instance data.
		/// </summary>
		public void FinalizeViewModel()
		{
			// If Cards was never read, this removes a handler that was never added, which has no
			// effect.
			this.InstrumentViewModel.SelectableItems.CollectionChanged -= HandleInstrumentItemsCollectionChanged;
		}

		#region IChannelViewModelObserver implementation

		/// <summary>
		/// Called when selecting chanells, updates the UI to reflect the new selection
		/// </summary>
		/// <param name="channelCollection"></param>
		public void OnSelectChannels(IChannelViewModelCollection channelCollection)
		{
			// Reading Cards here can build the collection if nothing has read it yet.
			foreach (ICardViewModel card in Cards)
			{
				(card as SelectableItemViewModel)?.OnSelectionChanged();
			}
		}

		/// <summary>
		/// Called when channels are added
		/// </summary>
		/// <param name="channelCollection"></param>
		/// <param name="added"></param>
		public void OnAddChannels(IChannelViewModelCollection channelCollection, IEnumerable<IChannelViewModel> added)
		{
			// No action. Graph is synchronized in the view model, we just listen to it here
		}

		/// <summary>
		/// Called when channels are removed
		/// </summary>
		/// <param name="channelCollection"></param>
		/// <param name="removed"></param>
		public void OnRemoveChannels(IChannelViewModelCollection channelCollection, IEnumerable<IChannelViewModel> removed)
		{
			// No action. Graph is synchronized in the view model, we just listen to it here
		}

		/// <summary>
		/// Called when channels refresh
		/// </summary>
		/// <param name="channelCollection"></param>
		/// <param name="refreshed"></param>
		public void OnRefreshChannels(IChannelViewModelCollection channelCollection, IEnumerable<IChannelViewModel> refreshed)
		{
			// No action. This doesn't affect the selectable items graph display  
		}

		#endregion

		#region IInstrumentStateObserver

		/// <summary>
		/// Called when the instrument closes
		/// </summary>
		/// <param name="instrument"></param>
		public void OnClose(IInstrument instrument)
		{
			// Instruments cannot safely be closed from the host
		}

		/// <summary>
		/// Called when an instrument goes into error state
		/// </summary>
		/// <param name="instrument"></param>
		public void OnError(IInstrument instrument)
		{
			// An error switches every card body to the greyed value view.
			this.NotifyCardsOfInstrumentStateChange();
		}

		/// <summary>
		/// Called when the instrument initializes
		/// </summary>
		/// <param name="instrument"></param>
		public void OnInitialize(IInstrument instrument)
		{
			// No action.
		}

		/// <summary>
		/// Called when an instrument queries configuration
		/// </summary>
		/// <param name="instrument"></param>
		public void OnQueryConfiguration(IInstrument instrument)
		{
			// No action.
		}

		/// <summary>
		/// Called when an instrument starts
		/// </summary>
		/// <param name="instrument"></param>
		public void OnStart(IInstrument instrument)
		{
			this.NotifyCardsOfInstrumentStateChange();
		}

		/// <summary>
		/// Called when an instrument stops
		/// </summary>
		/// <param name="instrument"></param>
		/// <param name="goalStateIsStarted"></param>
		/// <param name="previousStateIsStarted"></param>
		public void OnStop(IInstrument instrument, bool goalStateIsStarted, bool previousStateIsStarted)
		{
			// Stops that do not come from a started state leave the card bodies as they are.
			if (previousStateIsStarted)
			{
				// Only need to do this if the state was previously started.
				// Once there's a new start in this case the errored state will goto error. 
				// Need to manually trigger an errored/visualization calculation 
				this.NotifyCardsOfInstrumentStateChange(goalStateIsStarted);
			}
		}

		/// <summary>
		/// Called when a configuration has been updated on the instrument
		/// </summary>
		/// <param name="instrument"></param>
		public void OnUpdateConfiguration(IInstrument instrument)
		{
			this.NotifyCardsOfInstrumentStateChange();
		}

		/// <summary>
		/// Called when a monitor mode is changed on an instrument
		/// </summary>
		/// <param name="instrument"></param>
		/// <param name="newMonitorMode"></param>
		public void OnChangeMonitorMode(IInstrument instrument, MonitorMode newMonitorMode)
		{
			// No action.
		}

		#endregion

		#region IInstrumentStateObserver

		/// <summary>
		/// Called when an instrument shuts down
		/// </summary>
		/// <param name="instrument"></param>
		public void OnShutdown(IInstrument instrument)
		{
			// No action
		}

		#endregion

		#region Visualization update

		/// <summary>
		/// Updates instrument viewmodel with this update request
		/// </summary>
		/// <param name="selectedItems"></param>
		internal void RaiseSelectionChanged(IEnumerable<SelectableItemViewModel> selectedItems)
		{
			// A null selection clears the instrument's channel selection instead of leaving it
			// unchanged.
			var selectedChannels = Enumerable.Empty<IChannelViewModel>();

			if (selectedItems != null)
			{
				// Deferred query; each item's backing instrument item is passed on as a channel.
				selectedChannels = selectedItems.Select(item => item.InstrumentSelectableItemViewModel);
			}

			this.InstrumentViewModel.SelectChannels(selectedChannels);
		}

		private void NotifyCardsOfInstrumentStateChange(bool? goalStateIsStarted = null)
		{
			foreach (ICardViewModel cardViewModel in this.Cards)
			{
				((SelectableItemViewModel)cardViewModel).RefreshVisual(goalStateIsStarted);
			}
		}
		#endregion

		#region Instrument Item Collection management

		private void InitializeCardsCollection()
		{
			this.cards = new ObservableCollection<ICardViewModel>();

			// The card action list is registered before the cards are added, which also register
			// their own lists.
			cardActionList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
			InstrumentViewModel.AddAttributeActionList(cardActionList);

			var instrumentItems = this.InstrumentViewModel.SelectableItems;
			foreach (ISelectableItemViewModel item in instrumentItems)
			{
				this.AddCard(item);
			}

			instrumentItems.CollectionChanged += HandleInstrumentItemsCollectionChanged;
		}

		private void HandleInstrumentItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Add and Remove change the cards of their items; after a Reset or a Replace the cards
			// are made again from the instrument's items. Move leaves the cards as they are.
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (ISelectableItemViewModel item in e.NewItems)
				{
					this.AddCard(item);
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (ISelectableItemViewModel item in e.OldItems)
				{
					this.RemoveCard(item);
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Reset || e.Action == NotifyCollectionChangedAction.Replace)
			{
				foreach (var item in mapInstrumentItemToCard.Keys.ToList())
				{
					this.RemoveCard(item);
				}
				foreach (ISelectableItemViewModel item in this.InstrumentViewModel.SelectableItems)
				{
					this.AddCard(item);
				}
			}
		}

		private void AddCard(ISelectableItemViewModel instrumentItem)
		{
			// Add card to mapping table
			SelectableItemViewModel card = new SelectableItemViewModel(instrumentItem, this.InstrumentViewModel)
			{
				ParentViewModel = this
			};
			// The map entry is added before the card so that a duplicate item throws before a
			// second card appears.
			mapInstrumentItemToCard.Add(instrumentItem, card);
			cards.Add(card);
			
			//Add ourselves as an action list provider for this card, all of this cards child actions will be part of the instruments
			InstrumentViewModel.AddAttributeActionList(card.ViewModelAttributeActionList);
		}

		private void RemoveCard(ISelectableItemViewModel item)
		{
			// The indexer throws KeyNotFoundException for an item that never got a card.
			SelectableItemViewModel card = mapInstrumentItemToCard[item];
			// The action list is removed before the card leaves the collection, in the reverse
			// order of AddCard.
			InstrumentViewModel.RemoveAttributeActionList(card.ViewModelAttributeActionList);
			cards.Remove(card);
			mapInstrumentItemToCard.Remove(item);
		}

		#endregion
	}
}
