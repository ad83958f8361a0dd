/*
 * Feeds the table editor with one TableRowContent per instrument table row and keeps that set in
 * step with the instrument's row collection. Init must run first. It stores the instrument view
 * model and builds the rows, whose construction registers columns in the shared
 * TableColumnManager. It then adds those columns, applies grouping and subscribes to collection
 * changes. Later adds, removes and replaces arrive through OnTableRowsCollectionChanged and go
 * through the row-to-content map. Grouping tags each shared column with the groups whose rows use
 * it, so each group shows only its own columns, and FinalizeViewModel undoes the subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using NationalInstruments.Controls.Tables;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Restricted;
using GroupDescription = NationalInstruments.Controls.Tables.Model.GroupDescription;
using SortDescription = NationalInstruments.Controls.Tables.Model.SortDescription;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Implementation of the data values to display in the table editor
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1600:ElementsMustBeDocumented", Justification = Justifications.InternalClass)]
    public class TableDataSource : ContentDataSource, IFinalizeViewModelObserver
    {
        public TableDataSource()
        {
            ColumnManager = new TableColumnManager();
            // Maps each instrument row view model to its row content, so removals and replacements
            // can find the existing row without a search.
            TableRowsByInstrumentRowViewModel = new Dictionary<ITableRowViewModel, TableRowContent>();
        }

        internal TableColumnManager ColumnManager { get; private set; }
        internal IInstrumentViewModel InstrumentViewModel { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly", Justification = Justifications.FromExistingCodeBase)]
        internal IDictionary<ITableRowViewModel, TableRowContent> TableRowsByInstrumentRowViewModel { get; private set; }

        /// <summary>
        /// Called through the finalize observer registered in Init, and relies on
        /// InstrumentViewModel having been set there.
        /// </summary>
        public void FinalizeViewModel()
        {
            WeakEventManager<ObservableCollection<ITableRowViewModel>, NotifyCollectionChangedEventArgs>.RemoveHandler(InstrumentViewModel.TableRows, "CollectionChanged", OnTableRowsCollectionChanged);
        }

        public override GroupDescription CreateGroupDescription(string name, object value, DataRowRange rowRange)
        {
            var groupDescription = base.CreateGroupDescription(name, value, rowRange);

            var groupName = groupDescription.Name;
            // Columns are shared across groups, so each non-default group collects its column set
            // from one representative row. That row is the one at the start of an existing group
            // with the same name and value, or else the last row, scanning backwards, that belongs
            // to the group.
            if (groupName != DataSourceStrings.AllItemsGroupName)
            {
                TableRowContent tableRowContent = null;

                var groupInfo = GroupInfos.FirstOrDefault(g => g.GroupDescription.EqualsNameAndValue(groupDescription));
                if (groupInfo != null)
                {
                    tableRowContent = (TableRowContent)this[groupInfo.GroupDescription.RowRange.StartIndex];
                }
                else
                {
                    for (var i = Count - 1; i >= 0; i--)
                    {
                        tableRowContent = (TableRowContent)this[i];
                        if (this.IsRowInThisGroup(tableRowContent, groupDescription))
                        {
                            break;
                        }

                        tableRowContent = null;
                    }
                }

                // ApplicableGroups accumulates names, so a column used by rows in several groups
                // passes the filter of each of them.
                tableRowContent.Values.ForEach(kvp => ((TableDataColumn)kvp.Key).ApplicableGroups.Add(groupName));
                // The filter looks for the same group name the set was filled with.
                groupDescription.ColumnFilter = c => ((TableDataColumn)c).ApplicableGroups.Contains(groupName);
            }

            return groupDescription;
        }

        public override IEnumerable<int> SetValue([NotNull] IEnumerable<DataRowRange> rowRanges, [NotNull] IDataColumn column, object value)
        {
            //// We use the instrument lock to ensure only one value is written to the instrument at a time.
            //// Performing multiple writes at once can impact performance.
            //// The table editor implementation of IDataSource.SetValue can potentially call this for several rows at a time.
            using (new InstrumentUpdateLock(InstrumentViewModel.Instrument))
            {
                return base.SetValue(rowRanges, column, value);
            }
        }

        #region internal methods

        internal void Init(IInstrumentViewModel instrumentViewModel)
        {
            InstrumentViewModel = instrumentViewModel;
            // Rows are built before ColumnsToDisplay is read because building each row is what
            // creates the columns; reading it earlier would give an empty array.
            AddRows(instrumentViewModel.TableRows);

            var columns = ColumnManager.ColumnsToDisplay;
            AllColumns.AddItems(columns);

            // Grouping follows the first active row's group-by attribute; with no rows, or no such
            // attribute, the table stays ungrouped.
            var firstRow = (TableRowContent)ActiveRows.FirstOrDefault();
            if (firstRow != null && firstRow.GroupByAttribute != null)
            {
                var attributeName = firstRow.GroupByAttribute.ColumnGroupingName;
                GroupByAttributeName(attributeName);
            }

            InstrumentViewModel.AddFinalizeObserver(this);

            // The weak subscription keeps the row collection from holding this data source alive;
            // FinalizeViewModel removes the same handler.
            WeakEventManager<ObservableCollection<ITableRowViewModel>, NotifyCollectionChangedEventArgs>.AddHandler(InstrumentViewModel.TableRows, "CollectionChanged", OnTableRowsCollectionChanged);
        }

        internal void GroupByAttributeName(string attributeName)
        {
            var columnDescriptor = ColumnManager.GetColumnDescriptor(attributeName);
            GroupSortDescription = new SortDescription(columnDescriptor, ListSortDirection.Ascending);
            // ToArray only forces enumeration of the sequence GroupBy returns; the array itself is
            // discarded.
            GroupBy(GroupSortDescription).ToArray();
        }

        internal IEnumerable<TableRowContent> AddRows([NotNull] IList<ITableRowViewModel> instrumentRowViewModels)
        {
            var tableRows = new TableRowContent[instrumentRowViewModels.Count];
            for (int i = 0; i < tableRows.Length; i++)
            {
                tableRows[i] = new TableRowContent(instrumentRowViewModels[i], this);
                // Dictionary.Add throws on a row view model that is already mapped.
                TableRowsByInstrumentRowViewModel.Add(instrumentRowViewModels[i], tableRows[i]);
            }
            AddItems(tableRows);
            return tableRows;
        }

        internal TableRowContent RemoveRow(ITableRowViewModel instrumentRowViewModel)
        {
            // The indexer throws if the view model was never added; the map entry is removed
            // before the row leaves the list.
            var rowContent = TableRowsByInstrumentRowViewModel[instrumentRowViewModel];
            TableRowsByInstrumentRowViewModel.Remove(instrumentRowViewModel);
            var rowIndex = ListHelper.IndexOf(this, rowContent);
            RemoveItemAt(rowIndex);
            return rowContent;
        }

        /// <summary>
        /// Resets row content, adds newly created columns to the applicable group and notifies table editor of the change
        /// </summary>
        internal void ResetRowContent(TableRowContent row)
        {
            // ResetTableRowContent returns only the columns the manager had to create; when every
            // column already existed there is nothing new to announce, so the method returns
            // early.
            var newColumns = row.ResetTableRowContent().ToList();
            if (newColumns.IsEmpty())
            {
                return;
            }

            // New columns are added to the applicable groups under this row's value in the
            // group-by column; the newColumn flag from the lookup is not used here.
            if (row.GroupByAttribute != null)
            {
                bool newColumn;
                var groupByColumn = ColumnManager.GetColumn(row.GroupByAttribute, out newColumn);
                var groupValue = row.GetValue(groupByColumn);
                foreach (var c in newColumns)
                {
                    ((TableDataColumn)c).ApplicableGroups.Add((string)groupValue);
                }
            }

            AddNewColumnsAndNotify(row.Values.Keys.ToHashSet());
        }

        #endregion

        #region private methods

        protected override IList<ColumnDescriptor> RemoveUnusedColumnsAndNotify()
        {
            var removedColumnDescriptors = base.RemoveUnusedColumnsAndNotify();
            // Keeps the manager in step, so a later attribute with the same grouping name builds a
            // fresh column instead of returning a removed descriptor.
            ColumnManager.UpdateColumnsDeleted(removedColumnDescriptors);
            return removedColumnDescriptors;
        }

        private void OnTableRowsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add, Remove and Replace are handled; any other action leaves the rows
            // unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each added row is announced separately with the full set of its columns.
                    if (e.NewItems.Count > 0)
                    {
                        var addedRows = AddRows(e.NewItems.Cast<ITableRowViewModel>().ToList());

                        foreach (var row in addedRows)
                        {
                            AddNewColumnsAndNotify(row.Values.Keys.ToHashSet());
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldItem in e.OldItems.Cast<ITableRowViewModel>())
                    {
                        RemoveRow(oldItem);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Old and new items are paired by index, and the existing row content is kept,
                    // re-keyed to the new view model and rebuilt, so the row stays in place. For
                    // example, replacing items 0 and 1 maps OldItems[0] to NewItems[0] and
                    // OldItems[1] to NewItems[1].
                    for (int i = 0; i <= e.OldItems.Count - 1; i++)
                    {
                        var rowInCollection = TableRowsByInstrumentRowViewModel[(ITableRowViewModel)e.OldItems[i]];
                        TableRowsByInstrumentRowViewModel.Remove((ITableRowViewModel)e.OldItems[i]);
                        TableRowsByInstrumentRowViewModel.Add((ITableRowViewModel)e.NewItems[i], rowInCollection);
                        rowInCollection.InstrumentTableRowViewModel = (ITableRowViewModel)e.NewItems[i];
                        ResetRowContent(rowInCollection);
                    }
                    // Runs once after all replacements, since rebuilt rows may no longer use some
                    // columns.
                    RemoveUnusedColumnsAndNotify();
                    break;
            }
        }

        #endregion
    }
}
