/*
 * Shows the instrument's channel rows in a table and keeps table selection, cell values and
 * filters in step with the instrument view model. Each row gets an action list, registered with
 * the instrument, that refreshes that row's cells when one of its attributes changes. Table
 * selection is pushed to the instrument as channel selections, and instrument selection changes
 * are pulled back into table row ranges. Adding and removing rows keeps both the action lists and
 * the selection in step. Filtering matches rows by a case-insensitive substring of any cell value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using System.Windows.Controls;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Controls;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    public class TableViewModel : ContentSctViewModel, IChannelViewModelObserver
    {
        private readonly ActionCollator actionCollator;
        public TableViewModel
        (
            TableDataSource contentDataSource,
            ActionCollator actionCollator
        ) : base(contentDataSource)
        {
            // Row registration, observer setup and the first selection sync all happen inside the
            // scope of a ChannelSelectionUpdateLock on the instrument view model.
            using (new ChannelSelectionUpdateLock(InstrumentViewModel))
            {
                FrozenColumnCount = 1;
                contentDataSource.ForEach(r =>
                    AddAttributeActionList((TableRowContent)r));
                InstrumentViewModel.AddChannelViewModelObserver(this);
                UpdateSelectedRowsInTable();

                this.actionCollator = actionCollator;
            }
        }

        public TableViewModel ChannelDataViewModel => this;

        internal TableDataSource TableDataSource => (TableDataSource)DataSource;

        internal IInstrumentViewModel InstrumentViewModel => TableDataSource.InstrumentViewModel;

        internal SortDescription GroupSortDescription { get; private set; }

        public void OnSelectChannels(IChannelViewModelCollection channelCollection) => UpdateSelectedRowsInTable();

        public void OnAddChannels(IChannelViewModelCollection channelCollection, IEnumerable<IChannelViewModel> added)
        {
        }

        public void OnRemoveChannels(IChannelViewModelCollection channelCollection, IEnumerable<IChannelViewModel> removed)
        {
        }

        /// <summary>
        /// New rows get their action lists registered, and the table selection is then re-synced,
        /// since the instrument may already mark the new rows as selected.
        /// </summary>
        public override void RowsAdded(IRowContent[] addedRows, int[] indices)
        {
            base.RowsAdded(addedRows, indices);
            addedRows.ForEach(r =>
                AddAttributeActionList((TableRowContent)r));

            UpdateSelectedRowsInTable();
        }

        /// <summary>
        /// Each removed row's stored action list is unregistered before the selection is re-synced
        /// without it.
        /// </summary>
        public override void RowsRemoved(IRowContent[] removedRows, int[] indices)
        {
            base.RowsRemoved(removedRows, indices);
            removedRows.ForEach(row =>
                InstrumentViewModel.RemoveAttributeActionList(((TableRowContent)row).ViewModelAttributeActionList));

            UpdateSelectedRowsInTable();
        }

        public override void OnSelectionChanged
        (IEnumerable<DataRowRange> oldSelection,
            IEnumerable<DataRowRange> newSelection)
        {
            // The instrument row view model of each selected table index is collected and sent to
            // the instrument as the new channel selection.
            base.OnSelectionChanged(oldSelection, newSelection);

            var selectedRowsModels = new List<IChannelViewModel>();
            foreach (var i in SelectedRowRanges.Indices())
            {
                ITableRowViewModel instrumentTableRow = ((TableRowContent)DataSource[i]).InstrumentTableRowViewModel;
                selectedRowsModels.Add(instrumentTableRow);
            }

            UpdateAvailableValuesForEnumerableColumns();
            InstrumentViewModel.SelectChannels(selectedRowsModels);
        }

        /// <summary>
        /// Rebuilds the table selection from the rows the instrument marks as selected. Instrument
        /// rows the data source does not know are skipped, and so are rows whose index FindItem
        /// cannot find.
        /// </summary>
        internal void UpdateSelectedRowsInTable()
        {
            var selectedModelRows = new List<int>();
            foreach (var range in SelectedRowRanges)
            {
                selectedModelRows.AddRange(range.Indices);
            }

            var presentedSelectedRows = new List<int>();
            foreach (var selectedModelRow in InstrumentViewModel.TableRows.Where(tableRow => tableRow.Selected).ToList().Where(TableDataSource.TableRowsByInstrumentRowViewModel.ContainsKey).Select(selectedModelRow => TableDataSource.TableRowsByInstrumentRowViewModel[selectedModelRow]).ToList())
            {
                IRowContent localRow = selectedModelRow;
                int rowIndex = TableDataSource.FindItem(r => r.Equals(localRow), out localRow);

                if (rowIndex != -1)
                    presentedSelectedRows.Add(rowIndex);
            }

            // check if the table selection already matches the instrument selection
            if (presentedSelectedRows.All(selectedModelRows.Contains) && presentedSelectedRows.Count == selectedModelRows.Count)
                return;

            // Reaching here means the two selections differ. If the instrument reports a selection
            // back through OnSelectChannels, the earlier match check returns before this point, so
            // the table is not cleared and reselected.
            ClearSelection();

            // Returning here leaves the table with no selection and guarantees an element at index
            // 0 below.
            if (!presentedSelectedRows.Any())
                return;

            using (var selectionBatch = this.BeginSelectionChange())
            {
                // assume not empty
                presentedSelectedRows.Sort();

                var begin = presentedSelectedRows[0];
                // Consecutive indices are merged into one range. For example, sorted rows 2, 3, 4,
                // 7 and 9 give ranges from 2 to 4 and 7 to 7 inside the loop, and 9 to 9 after it.
                for (var i = 1; i < presentedSelectedRows.Count; i++)
                {
                    if (presentedSelectedRows[i] != presentedSelectedRows[i - 1] + 1)
                    {
                        SelectRange(DataRowRange.Create(begin, presentedSelectedRows[i - 1]));
                        begin = presentedSelectedRows[i];
                    }
                }

                SelectRange(DataRowRange.Create(begin, presentedSelectedRows[presentedSelectedRows.Count - 1]));
            }
        }

        /// <summary>
        /// A null text only clears the filters, so every row is shown after Filter. Otherwise a row
        /// is kept when any non-null value's string contains the text, ignoring case, so "ch" keeps
        /// a row holding "Ch1".
        /// </summary>
        internal void FilterByValue
        (
            string valueText
        )
        {
            if (SelectedRowCount > 0)
            {
                //Setting the selected channel as empty will clear out the current selections inside the table
                InstrumentViewModel.SelectChannels(Enumerable.Empty<IChannelViewModel>());
            }

            ClearFilters();
            if (valueText != null)
            {
                AddFilterDescription
                (
                    new FilterDescription
                        (
                            o =>
                            (o is IRowContent rowContent
                            && rowContent.Values.Values.Any
                            (value => value != null
                                    && value.ToString().ToUpperInvariant().Contains(valueText.ToUpperInvariant())
                            )
                        )
                    )
                );
            }

            Filter();
        }

        internal void OnFilterTextChanged
        (
            string filterText,
            ICollection<TextChange> changes
        )
        {
            FilterByValue(filterText);
        }

        /// <summary>
        /// Builds one action per attribute of the row; each action refreshes that attribute's cell
        /// in that row only.
        /// </summary>
        private IViewModelAttributeActionList CreateViewModelAttributeActionList
        (
        TableRowContent rowContent)
        {
            var actionList = AttributeActionListFactory.CreateViewModelAttributeActionList();

            foreach (var attribute in rowContent.InstrumentViewModelAttributes)
            {
                actionList.Add(attribute,
                    () => UpdateTableData(rowContent, attribute));
            }
            return actionList;
        }

        /// <summary>
        /// The list is stored on the row so that RowsRemoved can unregister the same instance.
        /// </summary>
        private void AddAttributeActionList(TableRowContent rowContent)
        {
            IViewModelAttributeActionList actionList = CreateViewModelAttributeActionList(rowContent);
            InstrumentViewModel.AddAttributeActionList(actionList);
            rowContent.ViewModelAttributeActionList = actionList;
        }

        private void UpdateTableData(TableRowContent row, IViewModelAttribute attribute)
        {
            row.RefreshAttributeValue(attribute);

            // For live-update attributes, only the attribute's column is notified in each visible
            // group. When a collator is present, this is queued per group instead of running now.
            // Other attributes notify every row of each visible group without naming a column.
            if (attribute.LiveUpdate)
            {
                foreach (var group in VisibleGroups)
                {
                    if (actionCollator != null)
                    {
                        actionCollator.AddAction(group, () => NotifyRows(group, attribute));
                    }
                    else
                        NotifyRows(group, attribute);
                }
            }
            else
            {
                VisibleGroups.ForEach
                (g => g.Rows.NotifyRowColumnValueChanged());
            }
        }

        /// <summary>
        /// Runs only when two or more rows are selected. The enum attributes of the first selected
        /// row choose the columns, and each column gets the values available in every selected row.
        /// For example, if one row allows Low and High and another allows only High, the column
        /// offers High.
        /// </summary>
        private void UpdateAvailableValuesForEnumerableColumns()
        {
            if (SelectedRowCount < 2)
                return;

            var firstRowIndex = SelectedRowRanges.Indices().FirstOrDefault();
            if (!(TableDataSource[firstRowIndex] is TableRowContent row))
                return;

            var enumColumns = row.InstrumentViewModelAttributes.Where(vm => vm is IEnumViewModelAttribute).Select(attribute => TableDataSource.ColumnManager.AttributeNameToColumnDescriptorMap[attribute.ColumnGroupingName].Column);
            foreach (var column in enumColumns)
            {
                var availableValuesForEnumColumn = SelectedRowRanges.Indices().Select(index => TableDataSource[index].AvailableValues(column)).Aggregate(Enumerable.Intersect);
                ((TableDataColumn)column).AvailableValues = availableValuesForEnumColumn.Select(o => o.ToString());
            }
        }

        /// <summary>
        /// The column to notify is looked up from the attribute through the column manager; the
        /// discarded out value is not used.
        /// </summary>
        private void NotifyRows(SctGroupViewModel group, IViewModelAttribute attribute)
        {
            group.Rows.NotifyRowColumnValueChanged(null, TableDataSource.ColumnManager.GetColumnDescriptor(attribute, out _).Column);
        }
    }
}
