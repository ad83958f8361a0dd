/*
 * Keeps one card per selectable instrument item and sends selection between the cards and the
 * instrument. The constructor registers for finalize, state and channel events, builds a card for
 * each existing item, and then watches the item collection. Collection changes add and remove
 * cards. Each card's attribute action list is registered with the instrument when the card is
 * added and unregistered when it is removed. Channel selection events make every card re-read its
 * selection, and some instrument state events make every card refresh its visual.
 */
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Document.Design;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Document.Design.Minimal
{
    public sealed class SelectableItemsControlViewModel
        : ViewModelBase, IFinalizeViewModelObserver, IInstrumentStateObserver, IChannelViewModelObserver
    {
        private readonly IViewModelAttributeActionList cardActionList;

        public SelectableItemsControlViewModel(IInstrumentViewModel instrumentViewModel)
        {
            InstrumentViewModel = instrumentViewModel;
            InstrumentViewModel.AddFinalizeObserver(this);
            InstrumentViewModel.AddStateObserver(this);
            InstrumentViewModel.AddChannelViewModelObserver(this);
            Cards = new ObservableCollection<SelectableItemViewModel>();
            // Registered with the instrument, this list raises its notifications through this view
            // model's NotifyPropertyChanged.
            cardActionList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
            InstrumentViewModel.AddAttributeActionList(cardActionList);
            var instrumentItems = InstrumentViewModel.SelectableItems;

            // Cards for the existing items are built before the collection handler is attached, so
            // each existing item gets exactly one card.
            foreach (var instrumentItem in instrumentItems)
            {
                this.AddCard(instrumentItem);
            }

            instrumentItems.CollectionChanged += this.HandleInstrumentItemsCollectionChanged;
        }

        /// <summary>
        /// This is the model of the SelectableItemsControl. It contains the ViewModels for all the cards in the control.
        /// </summary>
        public ObservableCollection<SelectableItemViewModel> Cards { get; }

        /// <summary>
        /// True only when the instrument's supported view types include the Graph flag.
        /// </summary>
        public bool IsGraphEnabled => this.InstrumentViewModel.SupportedViewTypes.HasFlag(ViewType.Graph);

        private IInstrumentViewModel InstrumentViewModel { get; }

        #region IFinalizeViewModelObserver

        /// <summary>
        /// Detaches the handler attached in the constructor; after this, changes to the
        /// instrument's items no longer touch Cards.
        /// </summary>
        public void FinalizeViewModel() => this.InstrumentViewModel.SelectableItems.CollectionChanged -= this.HandleInstrumentItemsCollectionChanged;

        #endregion

        #region IChannelViewModelObserver

        /// <summary>
        /// Each card reads IsSelected from its item, so re-raising that property is enough to show
        /// the instrument's new selection.
        /// </summary>
        public void OnSelectChannels(IChannelViewModelCollection channelCollection)
        {
            this.Cards.ForEach(
                card => card.OnSelectionChanged());
        }

        public void OnAddChannels(IChannelViewModelCollection channelCollection,
        System.Collections.Generic.IEnumerable<IChannelViewModel> added)
        {
        }

        public void OnRemoveChannels(IChannelViewModelCollection channelCollection,
        System.Collections.Generic.IEnumerable<IChannelViewModel> removed)
        {
        }

        public void OnRefreshChannels(IChannelViewModelCollection channelCollection,
        System.Collections.Generic.IEnumerable<IChannelViewModel> refreshed)
        {
        }

        #endregion

        #region IInstrumentStateObserver

        public void OnClose(IInstrument instrument)
        {
        }

        public void OnError(IInstrument instrument)
        {
            this.NotifyCardsOfInstrumentStateChange();
        }

        public void OnInitialize(IInstrument instrument)
        {
        }

        public void OnQueryConfiguration(IInstrument instrument)
        {

        }

        public void OnStart(IInstrument instrument)
        {
            this.NotifyCardsOfInstrumentStateChange();
        }

        /// <summary>
        /// Cards refresh only when the instrument was started before stopping, and they receive the
        /// goal state of the stop.
        /// </summary>
        public void OnStop(IInstrument instrument, bool goalStateIsStarted, bool previousStateIsStarted)
        {
            if (previousStateIsStarted)
            {
                this.NotifyCardsOfInstrumentStateChange(goalStateIsStarted);
            }
        }

        public void OnUpdateConfiguration(IInstrument instrument)
        {
            this.NotifyCardsOfInstrumentStateChange();
        }

        public void OnChangeMonitorMode(IInstrument instrument, MonitorMode newMonitorMode)
        {
        }

        public void OnShutdown(IInstrument instrument)
        {
        }

        #endregion

        /// <summary>
        /// Each card is mapped back to its instrument item. A null sequence becomes an empty one,
        /// so the instrument is told that no channel is selected.
        /// </summary>
        internal void RaiseSelectionChanged(System.Collections.Generic.IEnumerable<SelectableItemViewModel> selectedItems)
        {
            var selectedInstrumentChannels = System.Linq.Enumerable.Empty<IChannelViewModel>();

            if (selectedItems != null)
            {
                selectedInstrumentChannels =
                    selectedItems.Select(item => item.InstrumentSelectableItemViewModel);
            }

            this.InstrumentViewModel.SelectChannels(selectedInstrumentChannels);
        }

        /// <summary>
        /// The goal state defaults to false for every caller except OnStop.
        /// </summary>
        private void NotifyCardsOfInstrumentStateChange(bool goalStateIsStarted = false)
        {
            foreach (var card in Cards)
            {
                card.RefreshVisual(goalStateIsStarted);
            }
        }

        private void HandleInstrumentItemsCollectionChanged(object sender,
        NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Add and Remove change the cards of their items; after a Reset or a Replace the
                // cards are made again from the instrument's items. Move leaves the cards as they
                // are.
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
                // The cards are copied first because RemoveCard removes them from Cards, which
                // cannot be changed while it is being enumerated.
                foreach (var card in this.Cards.ToList())
                {
                    this.RemoveCard(card.InstrumentSelectableItemViewModel);
                }
                foreach (ISelectableItemViewModel item in this.InstrumentViewModel.SelectableItems)
                {
                    this.AddCard(item);
                }
            }
        }

        /// <summary>
        /// Registering the card's action list lets changes to the item's name update the card's
        /// label.
        /// </summary>
        private void AddCard(ISelectableItemViewModel instrumentItem)
        {
            var card = new SelectableItemViewModel(instrumentItem);
            this.Cards.Add(card);
            InstrumentViewModel.AddAttributeActionList(card.ViewModelAttributeActionList);
        }

        /// <summary>
        /// Single requires exactly one card per item and throws if there is none or more than one.
        /// The same cached action list that AddCard registered is unregistered before the card
        /// leaves Cards.
        /// </summary>
        private void RemoveCard(ISelectableItemViewModel item)
        {
            // Find the channel card associated with the item
            var channelCard =
                this.Cards.Single(card => card.InstrumentSelectableItemViewModel == item);
            InstrumentViewModel.RemoveAttributeActionList(channelCard.ViewModelAttributeActionList);

            // Remove the card
            this.Cards.Remove(channelCard);
        }
    }
}
