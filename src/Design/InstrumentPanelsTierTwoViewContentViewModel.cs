using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Controls;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// ViewModel for the <see cref="InstrumentPanelsTierTwoViewContent"/> custom dialog.
    /// </summary>
    /// <remarks>
    /// Holds the list of TierTwo elements. Defines the currently selected item and holds
    /// the UI for this item. Attempts to clear the list of function calls associated with the view
    /// model whenever the UI is redrawn..
    /// </remarks>
    public sealed class InstrumentPanelsTierTwoViewContentViewModel : BaseViewModel, IInstrumentInteractionObserver, IFinalizeViewModelObserver
    {
        private readonly InstrumentPanelsTierTwoManager _manager;
        private IInstrumentPanelsTierTwoListItem _selectedItem;
        private IEnumerable<IInstrumentPanelsTierTwoListItem> _listItems;
        private readonly IList<IViewModelAttributeActionList> _activeViewActionLists = new List<IViewModelAttributeActionList>();
        private readonly bool _alwaysShowList;
        private bool _isUserInteractionEnabled;
        private FrameworkElement _nonScrollableActiveView;
        private FrameworkElement _scrollableActiveView;
        private Dock _nonScrollableLocation;
        private readonly double _controlWidth;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentPanelsTierTwoViewContentViewModel"/> class.
        /// </summary>
        /// <param name="manager">The manager that holds this view. May not be <c>null</c>.</param>
        /// <param name="instrumentViewModel">The view model associated with this TierTwo UI. May not be <c>null</c>.
        /// This must be visible in all scopes so that it may be used for the ViewModelAttributeActionList.
        ///</param>
        /// <param name="controlWidth">The width of the TierTwo control. Must be positive.</param>
        internal InstrumentPanelsTierTwoViewContentViewModel(InstrumentPanelsTierTwoManager manager, IInstrumentViewModel instrumentViewModel, double controlWidth)
        {
            InstrumentViewModel = instrumentViewModel;
            _manager = manager;
            // The view model is registered for finalization, so FinalizeViewModel can later remove
            // the interaction observer added on the next line.
            InstrumentViewModel.AddFinalizeObserver(this);
            InstrumentViewModel.Instrument.AddInteractionObserver(this);
            // Seeded from the current state because the observer reports only later changes.
            IsUserInteractionEnabled = InstrumentViewModel.Instrument.Memento.IsInteractionEnabled.CurrentValue;
            var information = manager.GetTierTwoInformation();
            ListItems = information.ListItems;
            _alwaysShowList = information.AlwaysShowList;
            _controlWidth = controlWidth;
        }

        /// <summary>
        /// Gets the view model associated with this TierTwo UI.
        /// </summary>
        public IInstrumentViewModel InstrumentViewModel { get; }

        /// <summary>
        /// Gets the <see cref="IInstrumentPanelsTierTwoListItem"/> that may be displayed for the current panel.
        /// </summary>
        public IEnumerable<IInstrumentPanelsTierTwoListItem> ListItems
        {
            get { return _listItems; }
            private set
            {
                _listItems = value;
                NotifyPropertyChanged(nameof(ListItems));
            }
        }

        /// <summary>
        /// Gets the FrameworkElement that represents the currently visible but scrollable
        /// active view. May be <c>null</c> when the <see cref="InstrumentPanelsTierTwoViewContentViewModel"/> 
        /// is being initially constructed.
        /// </summary>
        public FrameworkElement ScrollableActiveView
        {
            get { return _scrollableActiveView; }
            private set 
            { 
                _scrollableActiveView = value;
                NotifyPropertyChanged(nameof(ScrollableActiveView));
            }
        }

        /// <summary>
        /// Gets the FrameworkElement that represents the currently visible but non scrollable
        /// active view. May be <c>null</c> when the <see cref="InstrumentPanelsTierTwoViewContentViewModel"/> 
        /// is being initially constructed or has no nonscrollable view elements.
        /// </summary>
        public FrameworkElement NonScrollableActiveView
        {
            get { return _nonScrollableActiveView; }
            private set
            {
                _nonScrollableActiveView = value;
                NotifyPropertyChanged(nameof(NonScrollableActiveView));
            }
        }

        /// <summary>
        /// When there are nonSrollable elements, this decides if they are displayed on the top or the bottom.
        /// </summary>
        public Dock NonScrollableLocation
        {
            get { return _nonScrollableLocation; }
            private set
            {
                _nonScrollableLocation = value;
                NotifyPropertyChanged(nameof(NonScrollableLocation));
            }
        }

        /// <summary>
        /// Gets a value indicating if the multiple panels are available and thus if the list of items should be
        /// displayed.
        /// </summary>
        /// <remarks>Can force <see cref="ShowList" /> to true by requiring it as part of construction.</remarks>
        public bool ShowList
        {
            // The list pane appears only with more than one item, unless the host information
            // requires it always.
            get { return _alwaysShowList || ListItems.Count() > 1; }
        }

        /// <summary>
        /// Gets or sets the currently selected <see cref="IInstrumentPanelsTierTwoListItem"/>. Cannot be <c>null</c>
        /// if <see cref="Document.Design.IInstrumentPanelsTierTwoListItem.IsVisible"/> is <c>true</c>.
        /// </summary>
        public IInstrumentPanelsTierTwoListItem SelectedItem
        {
            // The first item is the default when nothing is selected, so reading this on an empty
            // list throws.
            get { return _selectedItem ?? (_selectedItem = ListItems.First()); }
            set
            {
                // Setting the selection rebuilds both panes and re-registers the action lists,
                // even when the same item is set again.
                _selectedItem = value;
                CreateActiveView();
                NotifyPropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user can interact with the instrument.
        /// Instrument might be disabled for many reasons including a device being busy.
        /// </summary>
        public bool IsUserInteractionEnabled
        {
            get { return _isUserInteractionEnabled; }
            private set
            {
                // Change notification is raised only on a real change, so repeated equal
                // interaction reports do not rebind the panes.
                if (_isUserInteractionEnabled != value)
                {
                    _isUserInteractionEnabled = value;
                    NotifyPropertyChanged(nameof(IsUserInteractionEnabled));
                }
            }
        }

        /// <summary>
        /// Sets the selected item based on the string identifier.
        /// </summary>
        /// <param name="uniqueIdentifier">The identifier of the item to select.</param>
        public void SetSelectedItemBasedOnString(string uniqueIdentifier)
        {
            var matchingItems = ListItems.Where(o => o.UniqueIdentifier == uniqueIdentifier);
            // Unknown identifiers leave the current selection unchanged.
            if (!matchingItems.Any())
                return;

            SelectedItem = matchingItems.First();
        }

        /// <summary>
        /// Redraw the currently active view if this is required.
        /// </summary>
        public void RedrawActiveView()
        {
            var previouslySelectedIdentifier = SelectedItem.UniqueIdentifier;
            var information = _manager.GetTierTwoInformation();

            //A previous IInstrumentPanelsTierTwoListItem might not exist in the new list of items.
            var matchingItems = information.ListItems.Where(o => o.UniqueIdentifier == previouslySelectedIdentifier);
            // The selection is set before ListItems is replaced, so the rebuilt view uses the new
            // item objects. If the old identifier is gone, the first new item is taken, which
            // throws if the new list is empty.
            SelectedItem = matchingItems.FirstOrDefault() ?? information.ListItems.First();
        
            // UpdateTierTwoInformation just below assigns the same list again, so property-changed
            // fires twice.
            ListItems = information.ListItems;

            UpdateTierTwoInformation(information);

            NotifyPropertyChanged(nameof(ShowList));
        }

        /// <summary>
        /// Updates the list of items from the latest TierTwo information.
        /// </summary>
        /// <param name="tierTwoInformation">The latest view information from the ModelView host query.</param>
        public void UpdateTierTwoInformation(InstrumentPanelsTierTwoHostInformation tierTwoInformation)
        {
            ListItems = tierTwoInformation.ListItems;
        }

        /// <summary>
        /// Frees resources used by view model.
        /// </summary>
        public void FinalizeViewModel()
        {
            InstrumentViewModel.Instrument.RemoveInteractionObserver(this);
        }

        /// <summary>
        /// Called when the instrument interaction state changes. See <see cref="IInstrument.AddInteractionObserver"/>.
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        /// <param name="isNewInteractionEnabled">if set to <c>true</c> [is new interaction enabled].</param>
        public void OnInteractionChanged(IInstrument instrument, bool isNewInteractionEnabled)
        {
            IsUserInteractionEnabled = isNewInteractionEnabled;
        }

        /// <summary>
        /// Unregisters the view model attribute action lists for the view model when the TierTwo is closed.
        /// </summary>
        public void UnregisterViewModelAttributeActionLists()
        {
            foreach (var actionList in _activeViewActionLists)
            {
                InstrumentViewModel.RemoveAttributeActionList(actionList);
            }
            _activeViewActionLists.Clear();
        }

        /// <summary>
        /// Create and register the view model attribute action lists for the active view.
        /// </summary>
        private void RegisterViewModelAttributeActionList(IEnumerable<IViewModelAttribute> attributes)
        {
            //Create all the view model action lists!
            InitializeViewModelAttributeActionList(attributes, true);

            //Then register them all, controls depend on all lists being available.
            foreach (var actionList in _activeViewActionLists)
            {
                InstrumentViewModel.AddAttributeActionList(actionList);
            }
        }

        /// <summary>
        /// Create and register the view model attribute action lists.
        /// </summary>
        /// <param name="attributes">The attributes to create action lists for.</param>
        /// <param name="clearList">Whether the existing action lists are unregistered first.</param>
        private void InitializeViewModelAttributeActionList(IEnumerable<IViewModelAttribute> attributes, bool clearList)
        {
            if (clearList)
                UnregisterViewModelAttributeActionLists();

            //Create all the view model attributes.
            foreach (IViewModelAttribute attribute in attributes)
            {
                var groupVm = attribute as IGroupViewModelAttribute;
                if (groupVm != null)
                {
                    // Groups contribute only their children's action lists, never lists of their
                    // own; a group with null children adds nothing.
                    if (groupVm.Children != null)
                        InitializeViewModelAttributeActionList(groupVm.Children, false);
                }
                else
                {
                    _activeViewActionLists.AddRange(attribute.CreateViewModelAttributeActionLists());
                }
            }
        }

        /// <summary>
        /// Creates the currently active view.
        /// </summary>
        private void CreateActiveView()
        {
            var width = new GridLength(_controlWidth);
            var scrollableViewModelAttributes = SelectedItem.ViewModelAttributeListCreator().ToList();

            // With no scrollable attributes the pane is null and the scroll viewer shows nothing.
            ScrollableActiveView = scrollableViewModelAttributes.Any()
                ? InstrumentPanelsViewContentConverter.CreateTierTwoControlContent(scrollableViewModelAttributes, width)
                : null;

            var nonScrollableViewModelAttributes = SelectedItem.NonScrollableViewModelAttributeListCreator().ToList();

            if (nonScrollableViewModelAttributes.Any())
            {
                var nonScrollable = InstrumentPanelsViewContentConverter.CreateTierTwoControlContent(nonScrollableViewModelAttributes, width);

                var resources = InstrumentPanelsResources.Instance;
                // The margin depends on whether the left list pane is visible; it is fixed when
                // the view is built and not updated by a later ShowList change.
                nonScrollable.Margin = ShowList
                    ? (Thickness)resources[
                        "TierTwoContentMarginWithLeftPane"]
                    : (Thickness)resources[
                        "TierTwoContentMarginWithoutLeftPane"];
                NonScrollableActiveView = nonScrollable;

                // The location is left unchanged when there are no fixed elements, because the
                // pane is then null.
                NonScrollableLocation = SelectedItem.DisplayNonScrollableItemsOnTop
                    ? Dock.Top
                    : Dock.Bottom;
            }
            else
            {
                NonScrollableActiveView = null;
            }
            var allViewModelAttributes = scrollableViewModelAttributes.Concat(nonScrollableViewModelAttributes);
            // An item with no attributes unregisters the previous view's action lists.
            if (allViewModelAttributes.Any())
                RegisterViewModelAttributeActionList(allViewModelAttributes);
            else
                UnregisterViewModelAttributeActionLists();
        }
    }
}
