using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Document.Resources;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    internal sealed class InstrumentPickerGroupInformationViewModel : BaseViewModel
    {
        public InstrumentPickerGroupInformationViewModel(DiscoveredItemGroups groupId, FilterEventHandler discoveredItemsFilter)
        {
            GroupId = groupId;
            GroupName = GetGroupName(groupId);
            DiscoveredItems = new ObservableCollection<PickerLayoutInformationViewModel>();
            ItemsCollection = new CollectionViewSource
            {
                Source = DiscoveredItems
            };

            // Items are sorted by DisplayName before ServerName, while the grouping below is by
            // ServerName then DisplayName.
            ItemsCollection.SortDescriptions.AddRange(SortingRules);
            // Nested grouping puts server groups at the outer level and display name groups inside
            // them, which is the structure the view searches when it shows server tooltips.
            ItemsCollection.GroupDescriptions.AddRange(GroupingRules);
            // The shared filter handler is attached to every group, so one search filter covers
            // all groups and each is refreshed separately.
            ItemsCollection.Filter += discoveredItemsFilter;
        }

        public DiscoveredItemGroups GroupId { get; }

        public string GroupName { get; }

        public ObservableCollection<PickerLayoutInformationViewModel> DiscoveredItems { get; }

        public CollectionViewSource ItemsCollection { get; }

        private string GetGroupName(DiscoveredItemGroups groupId)
        {
            // New enum members need a name here; otherwise the constructor throws.
            return groupId switch
            {
                DiscoveredItemGroups.Measurements => Strings.InstrumentPickerOuterGroupMeasurements,
                DiscoveredItemGroups.LocalInstruments => Strings.InstrumentPickerOuterGroupInstruments,
                DiscoveredItemGroups.RemoteInstruments => Strings.InstrumentPickerOuterGroupRemoteInstruments,
                DiscoveredItemGroups.AddOns => Strings.InstrumentPickerOuterGroupAddOns,
                _ => throw new NotImplementedException($"Unknown group id = {groupId}")
            };
        }

        /// <summary>
        /// Grouping is hierarchical, in the order these rules appear, facilitated by <see cref="NationalInstruments.Design.GroupDefinition"/>-s.
        /// </summary>
        private static IEnumerable<GroupDescription> GroupingRules { get; } = new GroupDescription[]
        {
            new NationalInstruments.Design.GroupDefinition(nameof(PickerLayoutInformationViewModel.ServerName)),
            new NationalInstruments.Design.GroupDefinition(nameof(PickerLayoutInformationViewModel.DisplayName))
        };

        /// <summary>
        /// Sort order within each control.
        /// </summary>
        private static IEnumerable<SortDescription> SortingRules { get; } = new SortDescription[]
        {
            new SortDescription(nameof(PickerLayoutInformationViewModel.DisplayName), ListSortDirection.Ascending),
            new SortDescription(nameof(PickerLayoutInformationViewModel.ServerName), ListSortDirection.Ascending),
        };
    }
}
