using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Manages the <see cref="PickerLayoutInformationViewModel"/> filtering and access.
    /// </summary>
    public sealed class InstrumentPickerDiscoveredItems
    {
        /// <summary>
        /// All discovered items by group.
        /// </summary>
        private readonly Dictionary<DiscoveredItemGroups, InstrumentPickerGroupInformationViewModel> _allDiscoveredItems;

        /// <summary>
        /// Constructor for the <see cref="InstrumentPickerDiscoveredItems"/>.
        /// </summary>
        public InstrumentPickerDiscoveredItems(FilterEventHandler discoveredItemsFilter)
        {
            var measurements = new InstrumentPickerGroupInformationViewModel(DiscoveredItemGroups.Measurements, discoveredItemsFilter);
            var localInstruments = new InstrumentPickerGroupInformationViewModel(DiscoveredItemGroups.LocalInstruments, discoveredItemsFilter);
            var remoteInstruments = new InstrumentPickerGroupInformationViewModel(DiscoveredItemGroups.RemoteInstruments, discoveredItemsFilter);
            var addOns = new InstrumentPickerGroupInformationViewModel(DiscoveredItemGroups.AddOns, discoveredItemsFilter);
            // The order here sets the on-screen order of the outer groups, and the view expects
            // remote instruments to be the last outer group.
            Groups = new ObservableCollection<InstrumentPickerGroupInformationViewModel>{measurements,localInstruments,addOns,remoteInstruments};

            _allDiscoveredItems = new Dictionary<DiscoveredItemGroups, InstrumentPickerGroupInformationViewModel>
            {
                {DiscoveredItemGroups.Measurements, measurements},
                {DiscoveredItemGroups.LocalInstruments, localInstruments},
                {DiscoveredItemGroups.RemoteInstruments, remoteInstruments},
                {DiscoveredItemGroups.AddOns, addOns}
            };
        }

        /// <summary>
        /// Local instruments.
        /// </summary>
        public IEnumerable<PickerLayoutInformationViewModel> LocalInstruments =>
            _allDiscoveredItems[DiscoveredItemGroups.LocalInstruments].DiscoveredItems;

        /// <summary>
        /// Remote instruments.
        /// </summary>
        public IEnumerable<PickerLayoutInformationViewModel> RemoteInstruments =>
            _allDiscoveredItems[DiscoveredItemGroups.RemoteInstruments].DiscoveredItems;

        /// <summary>
        /// Measurements.
        /// </summary>
        public IEnumerable<PickerLayoutInformationViewModel> Measurements =>
            _allDiscoveredItems[DiscoveredItemGroups.Measurements].DiscoveredItems;

        /// <summary>
        /// Add-ons.
        /// </summary>
        public IEnumerable<PickerLayoutInformationViewModel> AddOns =>
            _allDiscoveredItems[DiscoveredItemGroups.AddOns].DiscoveredItems;

        /// <summary>
        /// All instruments - local and remote.
        /// </summary>
        public IEnumerable<PickerLayoutInformationViewModel> AllInstruments =>
            _allDiscoveredItems[DiscoveredItemGroups.LocalInstruments].DiscoveredItems
            .Concat(_allDiscoveredItems[DiscoveredItemGroups.RemoteInstruments].DiscoveredItems);

        /// <summary>
        /// All discovered items.
        /// </summary>
        public IEnumerable<PickerLayoutInformationViewModel> AllDiscoveredItems =>
            Groups.SelectMany(group => group.DiscoveredItems);

        internal ObservableCollection<InstrumentPickerGroupInformationViewModel> Groups { get; }

        /// <summary>
        /// Adds multiple new picker layout information items to the collection.
        /// </summary>
        /// <param name="items">the new picker layout information items to add.</param>
        internal void AddRange(IEnumerable<PickerLayoutInformationViewModel> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        /// <summary>
        /// Adds a new picker layout information item to the collection.
        /// </summary>
        /// <param name="item">the new picker layout information item to add.</param>
        internal void Add(PickerLayoutInformationViewModel item)
        {
            var groupKey = GetKeyFromViewModel(item);
            // Duplicates are not checked; adding the same item twice lists it twice.
            _allDiscoveredItems[groupKey].DiscoveredItems.Add(item);
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        internal bool Remove(PickerLayoutInformationViewModel item)
        {
            var groupKey = GetKeyFromViewModel(item);
            return _allDiscoveredItems[groupKey].DiscoveredItems.Remove(item);
        }

        /// <summary>
        /// Replaces the specified item.
        /// </summary>
        internal void Replace(PickerLayoutInformationViewModel originalItem, PickerLayoutInformationViewModel newItem)
        {
            // Should not be calling this across groups
            var originalGroupKey = GetKeyFromViewModel(originalItem);
            var newGroupKey = GetKeyFromViewModel(newItem);
            if (originalGroupKey != newGroupKey)
            {
                // Items are grouped by their panel flags, so a replacement that changes group must
                // be done as Remove plus Add.
                throw new InvalidOperationException($"Cannot replace items from different groups -- original={originalGroupKey}, updated={newGroupKey}");
            }

            var groupVm = _allDiscoveredItems[originalGroupKey];
            var originalIndex = groupVm.DiscoveredItems.IndexOf(originalItem);
            // IndexOf returns -1 when the original item is not present, and this indexer then
            // throws ArgumentOutOfRangeException.
            groupVm.DiscoveredItems[originalIndex] = newItem;
        }

        /// <summary>
        /// Refreshes all item collections, such as when a new item is added to a dictionary entry.
        /// </summary>
        internal void RefreshItemsCollections()
        {
            foreach (var group in Groups)
            {
                // The views need a manual refresh because editing a property on an existing item
                // does not re-run the filter, sort or grouping.
                group.ItemsCollection.View.Refresh();
            }
        }

        /// <summary>
        /// Returns which group the item belongs to, if any.
        /// </summary>
        internal InstrumentPickerGroupInformationViewModel GetGroup(PickerLayoutInformationViewModel item)
        {
            var groupKey = GetKeyFromViewModel(item);
            // First throws if the group has been removed by Clear.
            return Groups.First(x => x.GroupId == groupKey);
        }

        /// <summary>
        /// Removes all items.
        /// </summary>
        internal void Clear()
        {
            foreach (var group in Groups)
            {
                group.DiscoveredItems.Clear();
            }
            // After Clear the dictionary is empty, so Add, Remove, Replace and the per-group
            // properties throw until a new instance is created.
            Groups.Clear();
            _allDiscoveredItems.Clear();
        }

        /// <summary>
        /// Order matters: a measurement panel that is also remote falls under Measurements, and a
        /// remote plugin falls under AddOns.
        /// </summary>
        private static DiscoveredItemGroups GetKeyFromViewModel(PickerLayoutInformationViewModel item) =>
            item switch
            {
                { IsMeasurementPanel: true } => DiscoveredItemGroups.Measurements,
                { IsPluginPanel: true } => DiscoveredItemGroups.AddOns,
                { IsRemote: true } => DiscoveredItemGroups.RemoteInstruments,
                _=>DiscoveredItemGroups.LocalInstruments
            };
    }
}
